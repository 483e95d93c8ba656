/*
 * Holds an update-check reply that can cross a data-contract boundary: a flag and a message, plus
 * the updater and plugin binaries held in memory.
 */
using System;
using System.IO;
using System.Runtime.Serialization;

namespace serviceLib
{
    [DataContract]
    [Serializable]
    public class PluginUpdate
    {
        [DataMember]
        public bool HasUpdate { get; set; }

        [DataMember]
        public string Message { get; set; }

        [DataMember]
        public MemoryStream Updater { get; set; }

        [DataMember]
        public MemoryStream Plugin { get; set; }
    }
}
