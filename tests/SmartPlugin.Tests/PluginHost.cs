using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using FrontHost;
using Resto.Front.Api.V4;

namespace SmartPlugin.Tests
{
    /// <summary>
    /// Starts the plugin as the host does, with the host stand-in's operation service and a
    /// Config.xml beside the plugin whose addresses are 127.0.0.1 and whose ports are free ones.
    /// </summary>
    internal sealed class PluginHost : IDisposable
    {
        public readonly OperationService Service = OperationService.Load("restaurant.xml");
        public readonly int Port = FreePort();
        public readonly int AbPort = FreePort();
        public readonly int ServerPort;
        public static readonly string ConfigFile = Plugin.PluginConfigsPath + "Config.xml";
        private readonly Plugin plugin;

        public PluginHost(int serverPort = 0)
        {
            ServerPort = serverPort == 0 ? FreePort() : serverPort;
            File.WriteAllText(ConfigFile, string.Format(
                "<Settings><Config><Port>{0}</Port><ServerHost>127.0.0.1</ServerHost><ServerPort>{1}</ServerPort></Config>" +
                "<AB><Host>127.0.0.1</Host><Port>{2}</Port></AB><Payment><StateChange>1</StateChange><StatePayment>2</StatePayment></Payment></Settings>",
                Port, ServerPort, AbPort));
            PluginContext.Operations = Service;
            PluginContext.Notifications = Service;
            plugin = new Plugin();
        }

        /// <summary>Sends each request on one terminal connection and returns the last answer.</summary>
        public string Ask(params string[] requests)
        {
            using (TcpClient client = new TcpClient("127.0.0.1", Port))
            {
                string answer = null;
                foreach (string request in requests) answer = Exchange(client.GetStream(), request);
                return answer;
            }
        }

        public static string Exchange(NetworkStream stream, string text)
        {
            byte[] data = Encoding.UTF8.GetBytes(text);
            stream.Write(data, 0, data.Length);
            stream.ReadTimeout = 30000;
            byte[] buffer = new byte[65536];
            return Encoding.UTF8.GetString(buffer, 0, stream.Read(buffer, 0, buffer.Length));
        }

        public static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            plugin.Dispose();
        }
    }
}
