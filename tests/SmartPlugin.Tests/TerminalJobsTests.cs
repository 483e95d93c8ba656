/*
 * End-to-end tests that start the plugin through PluginHost, send XML commands to its terminal
 * port and check the answers and the resulting state in the operation service, Config.xml and the
 * log. The helpers build DISPOSE, FINDORDER and PAYMENT commands for a given terminal name. A
 * PAYMENT is accepted only after a DISPOSE from the same terminal name; a terminal that never sent
 * one gets an Error answer.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using FrontHost;
using Resto.Front.Api.V4.Data.Payments;
using Xunit;

namespace SmartPlugin.Tests
{
    public class TerminalJobsTests
    {
        private static string Dispose(string terminal, string pin)
        {
            return string.Format("<Command Name=\"{0}\" Comment=\"DISPOSE\"><Employee>{1}</Employee></Command>", terminal, pin);
        }

        private static string Find(string terminal, string number)
        {
            return string.Format("<Command Name=\"{0}\" Comment=\"FINDORDER\"><CheckNum>{1}</CheckNum></Command>", terminal, number);
        }

        /// <summary>
        /// The default SumPayment is not a number; with it, order 101 (CheckSum 350, CheckRest 20)
        /// gets a payment of 330, while an explicit "50" pays exactly 50.
        /// </summary>
        private static string Pay(string terminal, string number, string sum = "NumStateChange")
        {
            return string.Format("<Command Name=\"{0}\" Comment=\"PAYMENT\"><CheckNum>{1}</CheckNum><SumPayment>{2}</SumPayment></Command>", terminal, number, sum);
        }

        [Fact]
        public void RequestAnswersWithTheTerminalNameAndTime()
        {
            using (PluginHost host = new PluginHost())
                Assert.StartsWith("<Command Name=\"T1\" Time=\"", host.Ask("<Command Name=\"T1\" Comment=\"REQUEST\"/>"));
        }

        [Fact]
        public void GetPropertiesRefreshesTheStateNumbersFromTheTerminalServerAndSavesThem()
        {
            using (PluginHost host = new PluginHost())
            {
                // The test plays the terminal server at AbPort from Config.xml; the plugin
                // connects there during GETPROPERTIES and the stub answers with state numbers 7
                // and 8.
                TcpListener abServer = new TcpListener(IPAddress.Loopback, host.AbPort);
                abServer.Start();
                // Accepting runs on another task so the plugin's request can be answered while Ask
                // waits for the plugin's reply.
                Task<string> served = Task.Run(() =>
                {
                    using (TcpClient client = abServer.AcceptTcpClient())
                        return PluginHost.Exchange(client.GetStream(), "<Command Name=\"kkmsrv\"><NumStateChange>7</NumStateChange><NumStatePayment>8</NumStatePayment></Command>");
                });
                string answer = host.Ask("<Command Name=\"T1\" Comment=\"GETPROPERTIES\"/>");
                abServer.Stop();

                Assert.Contains("GETPROPERTIES", served.Result);
                Assert.Equal("<Command Name=\"T1\" SoftwareVersion=\"1.0\" HostIP=\"127.0.0.1\" Port3000=\"" + host.AbPort + "\" StateChange=\"7\" Payment=\"8\" Device=\"Demo Restaurant\" PaymentName=\"1.0\"/>", answer);
                // PluginHost wrote StateChange 1 and StatePayment 2, so reading 7 and 8 shows the
                // plugin saved the values it received.
                XElement payment = XElement.Load(PluginHost.ConfigFile).Element("Payment");
                Assert.Equal("7", (string)payment.Element("StateChange"));
                Assert.Equal("8", (string)payment.Element("StatePayment"));
            }
        }

        [Fact]
        public void DisposeLogsTheCashierInAndListsTablesWithPrintedBillsByNumber()
        {
            using (PluginHost host = new PluginHost())
            {
                // Name64 carries the cashier's name as Base64 of its UTF-8 bytes.
                string name64 = Convert.ToBase64String(Encoding.UTF8.GetBytes("Anna"));
                Assert.Equal("<Command Name=\"D1\" Employee=\"1111\" Name64=\"" + name64 + "\"><table num=\"2\"/><table num=\"3\"/></Command>", host.Ask(Dispose("D1", "1111")));
                // A PIN that matches no employee is answered with CloseAB instead of a table list.
                Assert.Equal("<Command Name=\"D1\" Command=\"CloseAB\"/>", host.Ask(Dispose("D1", "9999")));
            }
        }

        [Fact]
        public void FindOrderAnswersWithGuestsItemsSumsAndPayment()
        {
            using (PluginHost host = new PluginHost())
            {
                string answer = host.Ask(Find("F1", "101"));
                Assert.Contains("Order=\"101\" OrderID=\"d0000000-0000-0000-0000-000000000101\"", answer);
                Assert.Contains("Guests=\"2\" Products=\"2\" CheckSum=\"350\" CheckRest=\"20\" OrderStatus=\"false\"", answer);
                // A missing order (555) and order 100 both get the same CloseOrder answer under
                // the name kkmsrv rather than the terminal's name.
                Assert.Equal("<Command Name=\"kkmsrv\" Command=\"CloseOrder\"/>", host.Ask(Find("F1", "555")));
                Assert.Equal("<Command Name=\"kkmsrv\" Command=\"CloseOrder\"/>", host.Ask(Find("F1", "100")));
            }
        }

        [Fact]
        public void PaymentAfterDisposeAddsTheExternalPaymentToTheOrder()
        {
            using (PluginHost host = new PluginHost())
            {
                // Ask returns only the last answer, so this checks the PAYMENT reply; the DISPOSE
                // before it only authorizes the terminal.
                Assert.Equal("<Command Name=\"P1\" Command=\"CloseOrder\"/>", host.Ask(Dispose("P1", "2222"), Pay("P1", "101")));
                PaymentItem payment = (PaymentItem)host.Service.Orders.Single(o => o.Number == 101).Payments.Single();
                Assert.Equal(PaymentTypeKind.External, payment.Type.Kind);
                Assert.Equal(330m, payment.Sum);
                // The same FINDORDER reported OrderStatus false before the payment.
                Assert.Contains("OrderStatus=\"true\"", host.Ask(Find("P1", "101")));
                Assert.Equal("<Command Name=\"P1\" Command=\"CloseOrder\"/>", host.Ask(Dispose("P1", "2222"), Pay("P1", "102", "50")));
                Assert.Equal(50m, ((PaymentItem)host.Service.Orders.Single(o => o.Number == 102).Payments.Single()).Sum);
            }
        }

        [Fact]
        public void PaymentFailsForAnUnknownOrderAndForATerminalWithoutDispose()
        {
            using (PluginHost host = new PluginHost())
            {
                // An unknown order still gets CloseOrder, but the failure shows up in the
                // service's error messages with the order number.
                Assert.Equal("<Command Name=\"kkmsrv\" Command=\"CloseOrder\"/>", host.Ask(Dispose("P2", "2222"), Pay("P2", "555")));
                Assert.Contains(host.Service.ErrorMessages, m => m.Contains("555"));
                // Without a DISPOSE the answer is Error, and order 102 is left with no payment.
                Assert.Equal("<Command Name=\"kkmsrv\" Command=\"Error\"/>", host.Ask(Pay("P3-never-disposed", "102")));
                Assert.Empty(host.Service.Orders.Single(o => o.Number == 102).Payments);
            }
        }

        [Fact]
        public void JsPluginRequestIsAnsweredInsideCdata()
        {
            using (PluginHost host = new PluginHost())
            {
                // The JS plugin form wraps the command in a Request CDATA; the answer comes back
                // in CDATA with CRLF on both sides.
                string answer = host.Ask("<Request><![CDATA[<Command Name=\"J1\" Comment=\"REQUEST\"/>]]></Request>");
                Assert.StartsWith("\r\n<![CDATA[<Command Name=\"J1\" Time=\"", answer);
                Assert.EndsWith("\"/>]]>\r\n", answer);
            }
        }

        [Fact]
        public void MalformedXmlIsAnsweredWithAnError()
        {
            using (PluginHost host = new PluginHost())
            {
                Assert.Equal("<Command Name=\"kkmsrv\" Command=\"Error\"/>", host.Ask("<Command Name=\"M1\""));
                // Broken XML inside the CDATA still gets a CDATA-wrapped answer, unlike the bare
                // form above, which gets Error.
                Assert.StartsWith("\r\n<![CDATA[", host.Ask("<Request><![CDATA[<Command"));
            }
        }

        [Fact]
        public void OrderChangesRebuildTheOrdersListAndDisposeStopsServing()
        {
            // No using block here, because the test calls Dispose itself and then checks that the
            // port is closed.
            PluginHost host = new PluginHost();
            // The list is emptied first, so a matching count after one guest change shows the
            // whole list was rebuilt, not appended to.
            Plugin.AllOrders.Clear();
            Order order = host.Service.Orders[0];
            host.Service.AddOrderGuest("New guest", order, host.Service.AuthenticateByPin("1111"));
            Assert.Equal(host.Service.Orders.Count, Plugin.AllOrders.Count);

            host.Dispose();
            Assert.Throws<SocketException>(() => new TcpClient("127.0.0.1", host.Port));
        }

        [Fact]
        public void NightLogGoesOnInANewFileWhenTheDateChanges()
        {
            // The log date is set to yesterday before the host starts, so NightLog sees a date
            // change.
            Plugin._logDate = DateTime.Now.AddDays(-1);
            using (new PluginHost())
            {
                string today = Path.Combine(Plugin.PluginPath, Plugin.PluginName + "_" + DateTime.Now.ToString("yyyy-MM-dd") + ".log");
                // Deleting today's file makes sure the checked text can only come from writes
                // after NightLog.
                File.Delete(today);
                Plugin.NightLog();
                Plugin.Log.Info("after midnight");
                Assert.Equal(DateTime.Now.Date, Plugin._logDate.Date);
                Assert.Contains("after midnight", File.ReadAllText(today));
            }
        }
    }
}
