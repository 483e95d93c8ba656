// Stand-in for the terminal server ("AB server") that the plugin's GETPROPERTIES asks: listens on
// 127.0.0.1 at Config.xml's AB/Port and answers GETPROPERTIES with the state numbers given on its
// command line.
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Xml.Linq;

namespace AbServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 3)
            {
                Console.Error.WriteLine("usage: AbServer.exe <Config.xml> <NumStateChange> <NumStatePayment>");
                return 2;
            }
            int port = (int)XElement.Load(args[0]).Element("AB").Element("Port");
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("AB server stand-in on 127.0.0.1:{0}", port);
            while (true)
            {
                using (TcpClient client = listener.AcceptTcpClient())
                {
                    NetworkStream stream = client.GetStream();
                    byte[] buffer = new byte[4096];
                    string request = Encoding.UTF8.GetString(buffer, 0, stream.Read(buffer, 0, buffer.Length));
                    Console.WriteLine("request: {0}", request.Trim());
                    string answer = request.Contains("GETPROPERTIES")
                        ? string.Format("<Command Name=\"kkmsrv\"><NumStateChange>{0}</NumStateChange><NumStatePayment>{1}</NumStatePayment></Command>", args[1], args[2])
                        : "<Command Name=\"kkmsrv\" Command=\"Error\"/>";
                    byte[] data = Encoding.UTF8.GetBytes(answer);
                    stream.Write(data, 0, data.Length);
                    Console.WriteLine("answer: {0}", answer);
                }
            }
        }
    }
}
