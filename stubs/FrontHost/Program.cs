// Stand-in for the front-of-house host: loads a plugin assembly, hands it an in-memory operation
// service read from a restaurant data file, and runs it until standard input ends. The real host
// checks the plugin's licence module id; this stand-in checks no licence.
using System;
using System.Linq;
using System.Reflection;
using Resto.Front.Api.V4;

namespace FrontHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: FrontHost.exe <plugin.dll> <restaurant.xml>");
                return 2;
            }
            OperationService service = OperationService.Load(args[1]);
            PluginContext.Operations = service;
            PluginContext.Notifications = service;
            Type pluginType = Assembly.LoadFrom(args[0]).GetExportedTypes().First(t => typeof(IFrontPlugin).IsAssignableFrom(t));
            using ((IFrontPlugin)Activator.CreateInstance(pluginType))
            {
                Console.WriteLine("{0} started; end standard input to stop it.", pluginType.FullName);
                while (Console.ReadLine() != null)
                {
                }
            }
            return 0;
        }
    }
}
