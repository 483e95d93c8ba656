/*
 * Drives the plugin's notification handling end to end. A PluginHost starts the plugin, and the
 * test checks the auth request it sent. The test then writes framed XML requests to the plugin's
 * connection and reads back the framed answers. A frame is the payload length, the two characters
 * "><", then the payload. The cases check what the plugin appends to Plugin.Notifications or
 * reports through the host's ErrorMessages.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading;
using Xunit;

namespace SmartPlugin.Tests
{
    /// <summary>The test acts as the notification server that the plugin connects to at start.</summary>
    public class NotificationTests
    {
        /// <summary>
        /// Run owns the host for one test and disposes it afterwards. It hands the test two
        /// closures over the same stream: send only writes a frame, and ask writes one and returns
        /// the reply.
        /// </summary>
        private static void Run(Action<PluginHost, Func<string, string>, Action<string>> test)
        {
            using (PluginHost host = new PluginHost())
            {
                Assert.Contains("<user>OrderServ</user>", host.AuthRequest);
                Action<string> send = xml =>
                {
                    // The length prefix counts characters; for these ASCII payloads that equals
                    // the byte count.
                    byte[] data = Encoding.UTF8.GetBytes(xml.Length + "><" + xml);
                    host.Notifications.Write(data, 0, data.Length);
                };
                byte[] buffer = new byte[65536];
                // ask returns the text of a single Read into one 64 KiB buffer, so a reply must
                // arrive in one read to compare equal.
                test(host, xml => { send(xml); return Encoding.UTF8.GetString(buffer, 0, host.Notifications.Read(buffer, 0, buffer.Length)); }, send);
            }
        }

        private static void WaitFor(Func<bool> condition)
        {
            // Polls up to 300 times at 100 ms, about 30 seconds. It then asserts once more, so a
            // condition that never holds fails the test.
            for (int i = 0; i < 300 && !condition(); i++) Thread.Sleep(100);
            Assert.True(condition());
        }

        [Fact]
        public void GuestExitAddsANotificationWithTheTableAndSection()
        {
            Run((host, ask, send) =>
            {
                // "<response></response>" is 10 plus 11, or 21 characters, hence the "21><" prefix
                // on an empty answer.
                Assert.Equal("21><<response></response>", ask("<request><data_section code=\"1\" table=\"b0000000-0000-0000-0000-000000000010\" waiter=\"c0000000-0000-0000-0000-000000000001\" msg=\"exit\"/></request>"));
                Notification notification = Plugin.Notifications.Last();
                // Code 1 with a table id is expected to resolve that table's number 10, its
                // section Terrace and the waiter Anna, and to copy msg unchanged.
                Assert.Equal(new[] { "1", "10", "Terrace", "Anna", "exit" }, new[] { notification.Type, notification.Table, notification.Section, notification.Waitername, notification.Msg });
            });
        }

        [Fact]
        public void WaiterCallAddsANotificationWithTheOrdersTableAndWaiter()
        {
            Run((host, ask, send) =>
            {
                // Code 2 names an order instead of a table. The table number 3, the section and
                // the waiter Boris are expected to come from that order.
                Assert.Equal("21><<response></response>", ask("<request><data_section code=\"2\" order=\"d0000000-0000-0000-0000-000000000101\" msg=\"call\"/></request>"));
                Notification notification = Plugin.Notifications.Last();
                Assert.Equal(new[] { "2", "3", "Main hall", "Boris", "call" }, new[] { notification.Type, notification.Table, notification.Section, notification.Waitername, notification.Msg });
            });
        }

        [Fact]
        public void UnknownTableIsReportedToStaffAndBadIdOrCodeIsAnsweredWithAnError()
        {
            Run((host, ask, send) =>
            {
                // The count is taken first so the last line can show that none of the three
                // requests added a notification.
                int count = Plugin.Notifications.Count;
                // A well-formed but unknown table id is sent without reading. It is expected to
                // get no framed reply, only a message to staff; a reply here would be read by the
                // next ask instead.
                send("<request><data_section code=\"1\" table=\"b0000000-0000-0000-0000-000000000099\"/></request>");
                WaitFor(() => host.Service.ErrorMessages.Contains("В этом ресторане нет такого стола."));
                // A table value that is no Guid is expected to get an error response. The split is
                // at the first "><" only, since the payload itself contains "><".
                Assert.StartsWith("<response><error type=\"", ask("<request><data_section code=\"1\" table=\"nope\"/></request>").Split(new[] { "><" }, 2, StringSplitOptions.None)[1]);
                // An unknown code, 7, is expected to be answered with an error that names the
                // unknown notification code.
                Assert.Contains("<error type=\"Неизвестный код уведомления.\">", ask("<request><data_section code=\"7\"/></request>"));
                Assert.Equal(count, Plugin.Notifications.Count);
            });
        }
    }
}
