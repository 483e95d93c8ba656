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
        public static readonly string ConfigFile = Plugin.PluginConfigsPath + "Config.xml";
        /// <summary>The plugin's connection to the notification server that the test acts as.</summary>
        public readonly NetworkStream Notifications;
        public readonly string AuthRequest = "";
        private readonly Plugin plugin;

        public PluginHost()
        {
            TcpListener server = new TcpListener(IPAddress.Loopback, 0);
            server.Start();
            int serverPort = ((IPEndPoint)server.LocalEndpoint).Port;
            File.WriteAllText(ConfigFile, string.Format(
                "<Settings><Config><Port>{0}</Port><ServerHost>127.0.0.1</ServerHost><ServerPort>{1}</ServerPort><CloudServer>http://127.0.0.1:16002/PluginService</CloudServer></Config>" +
                "<AB><Host>127.0.0.1</Host><Port>{2}</Port></AB><Payment><StateChange>1</StateChange><StatePayment>2</StatePayment></Payment></Settings>",
                Port, serverPort, AbPort));
            PluginContext.Operations = Service;
            PluginContext.Notifications = Service;
            plugin = new Plugin();
            Notifications = server.AcceptTcpClient().GetStream();
            server.Stop();
            Notifications.ReadTimeout = 30000;
            // Once the auth request is in, the plugin has finished connecting to this server.
            byte[] buffer = new byte[65536];
            while (!AuthRequest.EndsWith("</request>")) AuthRequest += Encoding.UTF8.GetString(buffer, 0, Notifications.Read(buffer, 0, buffer.Length));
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
