/*
 * Keeps a TCP connection to a notification server, authenticates on it, and turns each incoming
 * XML notification into an entry of Plugin.Notifications, writing an XML response back. Start runs
 * Receive on a background thread. Receive connects asynchronously and waits on the static
 * connectDone event, which ConnectCallback sets together with isConnected; it then sends the auth
 * request and reads frames in a loop. Messages in both directions are framed as their character
 * count, then "><", then the XML text. ProcessNotification handles code "1" (waiter and table) and
 * code "2" (order); an empty answer means nothing is written back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Resto.Front.Api;
using System.Net.Sockets;
using Resto.Front.Api.V4.Data.Security;
using System.Threading;
using System.Xml;
using Resto.Front.Api.V4.Data.Organization;
using Resto.Front.Api.V4.Data.Organization.Sections;
using Resto.Front.Api.V4.Data.Orders;
using Resto.Front.Api.V4.Data.Payments;

namespace SmartPlugin._Lib
{
    internal partial class NotificationClient
    {
        private ICredentials credentials;
        private IUser user;
        private NetworkStream stream;
        /// <summary>
        /// Set by ConnectCallback when a connect attempt ends, whether it succeeded or not; it is
        /// static, so Receive resets it before each attempt.
        /// </summary>
        internal static readonly ManualResetEvent connectDone = new ManualResetEvent(false);
        private static String receivedText;
        /// <summary>
        /// Written by ConnectCallback before connectDone is set, so Receive reads it only after the
        /// wait has returned.
        /// </summary>
        internal static bool isConnected;
        /// <summary>
        /// Checked by the receive loop only between frames; once Stop clears it, a failure caused
        /// by the close is not logged.
        /// </summary>
        private bool isActive;
        private TcpClient client;

        /// <summary>
        /// Connects to the notification server of Config.xml, sends the auth request, then answers
        /// the server's notifications on a background thread until Stop.
        /// </summary>
        internal void Start()
        {
            isActive = true;
            new Thread(Receive) { IsBackground = true }.Start();
        }

        /// <summary>
        /// The client is created on the background thread, so a Stop that runs before Receive
        /// reaches that point only clears the flag.
        /// </summary>
        internal void Stop()
        {
            isActive = false;
            if (client != null) client.Close();
        }

        private void Receive()
        {
            try
            {
                // Host and port come from the Config section; a port that Convert.ToInt32 cannot
                // parse throws into the outer catch.
                XmlSettings settings = new XmlSettings(Plugin.PluginConfigsPath + "Config.xml");
                // Cleared before BeginConnect so a signal left from an earlier attempt cannot end
                // the wait at once.
                connectDone.Reset();
                client = new TcpClient();
                client.BeginConnect(settings.GetValue("ServerHost", "Config"), Convert.ToInt32(settings.GetValue("ServerPort", "Config")), new AsyncCallback(ConnectCallback), client);
                // Waits at most 20000 ms; on a timeout or failed connect it logs and the thread
                // ends without retrying.
                if (!connectDone.WaitOne(20000, false) || !isConnected)
                {
                    Plugin.Log.Error(Plugin.ServLang == "en" ? "The notification server is not reachable." : "Сервер уведомлений недоступен.");
                    return;
                }
                stream = client.GetStream();
                SendAuthRequest();
                // The reader is shared by every ReadFrame call, so characters it has buffered
                // beyond one frame remain available for the next one.
                StreamReader reader = new StreamReader(stream, Encoding.UTF8);
                string notification;
                while (isActive && (notification = ReadFrame(reader)) != null)
                {
                    try
                    {
                        XmlDocument document = new XmlDocument();
                        // A null XmlResolver keeps LoadXml from resolving external DTDs or
                        // entities.
                        document.XmlResolver = null;
                        document.LoadXml(notification);
                        string answer = ProcessNotification(document);
                        if (answer.Length == 0) continue;
                        // Framed like the auth request, with the count in UTF-16 characters rather
                        // than bytes; for example "<response></response>" is sent as
                        // "21><<response></response>".
                        byte[] data = Encoding.UTF8.GetBytes(answer.Length + "><" + answer);
                        stream.Write(data, 0, data.Length);
                    }
                    catch (Exception ex)
                    {
                        // A frame that fails to parse or process is logged with its raw text, and
                        // the loop continues with the next frame.
                        Plugin.Log.Error(notification, ex);
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions from ReadFrame, such as an unparsable length, also end up here and
                // stop the thread.
                if (isActive) Plugin.Log.Error(Plugin.ServLang == "en" ? "Notifications stopped." : "Уведомления остановлены.", ex);
            }
        }

        /// <summary>
        /// Reads one frame, framed as SendAuthRequest frames it; null at the end of the stream.
        /// </summary>
        private static string ReadFrame(StreamReader reader)
        {
            StringBuilder length = new StringBuilder();
            int c;
            // Collects the decimal length prefix up to '>'; -1 before that character means the
            // stream has ended.
            while ((c = reader.Read()) != '>')
            {
                if (c < 0) return null;
                length.Append((char)c);
            }
            // Skips the '<' of the "><" separator, so the frame body starts with the message's own
            // '<'.
            reader.Read();
            // For example, "4><<a/>" yields the prefix 4, and the next four characters are "<a/>".
            char[] text = new char[int.Parse(length.ToString())];
            // Read can return fewer characters than requested, so it loops until the buffer is
            // full; 0 means the stream ended mid-frame.
            for (int read = 0, n; read < text.Length; read += n)
                if ((n = reader.Read(text, read, text.Length - read)) == 0) return null;
            return new string(text);
        }

        internal static void ConnectCallback(IAsyncResult result)
        {
            try
            {
                // Cleared first so that an early return or an exception leaves it false.
                isConnected = false;

                TcpClient client = result.AsyncState as TcpClient;

                // A closed TcpClient has no underlying socket; returning here leaves isConnected
                // false, and finally still releases the waiter.
                if (client == null || client.Client == null)
                    return;

                // Throws if the connection failed, and that throw lands in the catch below.
                client.EndConnect(result);

                isConnected = true;
            }
            catch (Exception)
            {
                isConnected = false;
            }
            finally
            {
                // Runs on every path, so the wait in Receive never has to time out once the
                // callback has run.
                connectDone.Set();
            }
        }

        private void SendAuthRequest()
        {
            string finalVersion = "1.1";

            string authPassword = "PASSWORD_PLACEHOLDER";

            // Placeholders {0} to {5} take the two versions, finalVersion, the user, authPassword
            // and the btusnum value; ver is concatenated directly and is en-GB when ServLang is
            // "en", otherwise ru-RU.
            string request = string.Format(@"<request id=""97921"" ver=""" + (Plugin.ServLang == "en" ? "en-GB" : "ru-RU") + @""">
<general_section><user>{3}</user><password>{4}</password></general_section>
<request_section li_ver=""{0}"" sm_ver=""{1}"" fnl_ver=""0.0.0.0.1"" fnl_inst=""{2}""></request_section>
<data_section><authPIN>1</authPIN><btusnum>{5}</btusnum></data_section>
</request>", Plugin.BraratroVersion, Plugin.PluginVersion, finalVersion, "OrderServ", authPassword, "MGR01");

            // The prefix counts the characters of the request text only, not of the prefix itself.
            request = request.Length + "><" + request;

            // The password text is replaced before logging, so the debug log never contains it.
            if (Plugin.DebugMode) Plugin.Log.Info(request.Replace(authPassword, "***"));

            byte[] data = Encoding.UTF8.GetBytes(request);

            stream.Write(data, 0, data.Length);
        }

        private static string ProcessNotification(XmlDocument document)
        {
            string code = "";
            string waiterId = "";
            string tableId = "";
            string orderId = "";
            string msg = "";
            // Only the first data_section is read; if there is none, the null node makes the loop
            // throw into Receive's inner catch.
            XmlNode dataSection = document.GetElementsByTagName("data_section")[0];

            // Attribute names are matched case-insensitively, unknown names are ignored, and
            // absent ones stay "".
            foreach (XmlAttribute attribute in dataSection.Attributes)
            {
                switch (attribute.Name.ToLower())
                {
                    case "code":
                        code = attribute.Value;
                        break;
                    case "waiter":
                        waiterId = attribute.Value;
                        break;
                    case "table":
                        tableId = attribute.Value;
                        break;
                    case "order":
                        orderId = attribute.Value;
                        break;
                    case "msg":
                        msg = attribute.Value;
                        break;
                }

            }
            Plugin.Log.Info(Plugin.ServLang == "en" ? "Incoming notification (code=" + code + ", waiter=" + waiterId + ", table=" + tableId + ", order=" + orderId + ", msg=" + msg + ")" : "Пришло уведомление (code=" + code + ", waiter=" + waiterId + ", table=" + tableId + ", order=" + orderId + ", msg=" + msg + ")");

            switch (code)
            {
                case "1":
                    try
                    {
                        IUser waiter = null;

                        // The waiter is optional, but a given id must resolve; an id that is not a
                        // Guid makes new Guid throw into the catch.
                        if (waiterId.Length > 0)
                        {
                            waiter = Plugin.OperationService.TryGetUserById(new Guid(waiterId));

                            if (waiter == null)
                            {
                                Plugin.OperationService.AddErrorMessage(@"Нет такого официанта!");
                                // An empty result means Receive sends no response for an unknown
                                // waiter or table.
                                return "";
                            }
                        }

                        // tableId is required, and an empty value makes new Guid throw, which
                        // produces an error response.
                        ITable table = Plugin.OperationService.TryGetTableById(new Guid(tableId));

                        if (table == null)
                        {
                            Plugin.OperationService.AddErrorMessage("В этом ресторане нет такого стола.");
                            return "";
                        }

                        // The waiter's name is kept, but the id is blanked unless some waiterCreds
                        // entry has an Id whose ToString equals it exactly.
                        if (waiterId.Length > 0 && Plugin.waiterCreds.All(creds => creds.Waiter.Id.ToString() != waiterId)) waiterId = "";

                        var section = Threads.GetSectionByTable(table);
                        Plugin.Notifications.Add
                        (
                            new Notification()
                            {
                                DateTime = DateTime.Now,
                                Type = code,
                                Waiterid = waiterId,
                                Waitername = waiter == null ? "" : waiter.Name,
                                Table = table.Number.ToString(),
                                Section = section == null ? "" : section.Name,
                                Msg = msg,
                                Received = new List<string>()
                            }
                        );
                    }
                    catch (Exception ex)
                    {
                        Plugin.OperationService.AddErrorMessage(string.Format("Не могу создать уведомление выхода (code={0}, msg={1})(waiterId={2})(tableId={3})", code, msg, waiterId, tableId));
                        Plugin.Log.Error(string.Format("Не могу создать уведомление выхода (code={0}, msg={1})(waiterId={2})(tableId={3})", code, msg, waiterId, tableId), ex);
                        // The exception message becomes the error type sent back to the server.
                        return string.Format("<response><error type=\"{0}\"></error></response>", ex.Message);
                    }
                    break;
                case "2":
                    try
                    {
                        IOrder order = Plugin.OperationService.TryGetOrderById(new Guid(orderId));

                        if (order == null)
                        {
                            Plugin.OperationService.AddErrorMessage(@"Нет такого заказа в этом ресторане.");
                            return "";
                        }
                        // The table is taken from the order itself, so this code needs only
                        // orderId.
                        var section = Threads.GetSectionByTable(OrderHelper.GetTable(order));
                        Plugin.Notifications.Add
                        (
                            new Notification()
                            {
                                DateTime = DateTime.Now,
                                Type = code,
                                Waiterid = (order.Waiter == null || Plugin.waiterCreds.All(creds => creds.Waiter.Id.ToString() != order.Waiter.Id.ToString())) ? "" : order.Waiter.Id.ToString(),
                                Waitername = (order.Waiter == null) ? "" : order.Waiter.Name,
                                Table = OrderHelper.GetTable(order).Number.ToString(),
                                Section = section == null ? "" : section.Name,
                                Msg = msg,
                                Received = new List<string>()
                            }
                        );
                    }
                    catch (Exception ex)
                    {
                        Plugin.OperationService.AddErrorMessage(string.Format("Не могу создать уведомление вызова (code={0}, msg={1})(orderId={2}): {3}", code, msg, orderId, ex.Message));
                        Plugin.Log.Error(string.Format("Не могу создать уведомление вызова (code={0}, msg={1})(orderId={2})", code, msg, orderId), ex);
                        return string.Format("<response><error type=\"{0}\"></error></response>", ex.Message);
                    }
                    break;
                // Any other code, including a missing one, gets an error response.
                default:
                    Plugin.Log.Error("Неизвестный код уведомления.");
                    Plugin.OperationService.AddErrorMessage(@"Неизвестный код уведомления.");

                    return "<response><error type=\"Неизвестный код уведомления.\"></error></response>";
            }

            // Sent for both handled codes once their notification has been added.
            return "<response></response>";
        }
    }
}
