/*
 * Describes one terminal entry as three plain strings exchanged through data contracts, with
 * member names kept lowercase exactly as declared.
 */
using System;
using System.Runtime.Serialization;

namespace serviceLib
{
    [DataContract]
    [Serializable]
    public class TerminalItem
    {
        [DataMember]
        public string terminal { get; set; }

        [DataMember]
        public string name { get; set; }

        [DataMember]
        public string ipport { get; set; }
    }
}
