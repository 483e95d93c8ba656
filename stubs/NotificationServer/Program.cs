// Stand-in for the notification server: listens on 127.0.0.1 at the given port, prints what the
// plugin sends (its auth request, then its answers, each framed as "length><xml"), and sends each
// line of standard input to the plugin as one framed notification.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace NotificationServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: NotificationServer.exe <port>");
                return 2;
            }
            TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            Console.WriteLine("Notification server stand-in on 127.0.0.1:{0}; waiting for the plugin.", args[0]);
            using (TcpClient client = listener.AcceptTcpClient())
            {
                NetworkStream stream = client.GetStream();
                new Thread(() =>
                {
                    StreamReader reader = new StreamReader(stream, Encoding.UTF8);
                    char[] buffer = new char[65536];
                    int read;
                    try
                    {
                        while ((read = reader.Read(buffer, 0, buffer.Length)) > 0)
                            Console.WriteLine("plugin: {0}", new string(buffer, 0, read));
                    }
                    catch (IOException)
                    {
                        // The connection ended.
                    }
                }) { IsBackground = true }.Start();
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    byte[] data = Encoding.UTF8.GetBytes(line.Length + "><" + line);
                    stream.Write(data, 0, data.Length);
                }
                Thread.Sleep(500);
            }
            return 0;
        }
    }
}
