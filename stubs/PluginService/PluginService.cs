// Stand-in for the plugin service that Common.CheckForUpdate asks: a WCF service over
// BasicHttpBinding on 127.0.0.1 answering from a folder. The folder holds new plugins by name
// (SmartPlugin.dll) and the updater (PluginUpdater.exe); a plugin whose assembly version is newer
// than the one asked is an update.
using System;
using System.IO;
using System.Reflection;
using System.ServiceModel;
using serviceLib;

namespace PluginService
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class PluginUpdateService : IPluginUpdateService
    {
        private readonly string folder;

        public PluginUpdateService(string folder)
        {
            this.folder = folder;
        }

        public PluginUpdate GetPluginUpdate(string pluginName, string pluginVersion)
        {
            string plugin = Path.Combine(folder, pluginName + ".dll");
            Version version = File.Exists(plugin) ? AssemblyName.GetAssemblyName(plugin).Version : null;
            if (version == null || version <= new Version(pluginVersion))
                return new PluginUpdate { HasUpdate = false, Message = pluginName + " " + pluginVersion + " is up to date." };
            return new PluginUpdate
            {
                HasUpdate = true,
                Message = pluginName + " " + version + " replaces " + pluginVersion + ".",
                Plugin = new MemoryStream(File.ReadAllBytes(plugin)),
                Updater = new MemoryStream(File.ReadAllBytes(Path.Combine(folder, "PluginUpdater.exe")))
            };
        }

        /// <summary>Hosts the service at the address until the returned host is closed.</summary>
        public static ServiceHost Open(string folder, string address)
        {
            ServiceHost host = new ServiceHost(new PluginUpdateService(folder));
            host.AddServiceEndpoint(typeof(IPluginUpdateService), new BasicHttpBinding(), address);
            host.Open();
            return host;
        }
    }

    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: PluginService.exe <Config.xml> <folder>");
                return 2;
            }
            string address = (string)System.Xml.Linq.XElement.Load(args[0]).Element("Config").Element("CloudServer");
            using (PluginUpdateService.Open(args[1], address))
            {
                Console.WriteLine("Plugin service stand-in at {0}, serving {1}; end standard input to stop it.", address, args[1]);
                while (Console.ReadLine() != null)
                {
                }
            }
            return 0;
        }
    }
}
