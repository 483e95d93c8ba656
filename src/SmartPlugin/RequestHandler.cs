/*
 * Runs a line-based XML request/response exchange over one stream. Serve decodes each chunk it
 * reads as UTF-8 and passes it to ProcessRequest. ProcessRequest parses a Command element, picks a
 * branch from its attributes, and writes one UTF-8 XML reply back to the same stream. A request
 * containing CDATA is unwrapped by handleJS, which runs a nested handler over a MemoryStream and
 * wraps that handler's output in CDATA. Branches share static state on SmartPlugin.Plugin: DISPOSE
 * fills the parallel ABDevices/ABPins lists, and FINDORDER and PAYMENT read them back to
 * authenticate by the device's stored PIN. GETPROPERTIES reads and updates Config.xml and asks a
 * TCP server for payment state numbers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using System.Xml;

using log4net;
using Resto.Front.Api.V4.Data.Organization.Sections;
using Resto.Front.Api.V4.Data.Orders;
using Resto.Front.Api.V4.Data.Payments;
using Resto.Front.Api.V4.Data.Security;
using System.Reactive.Linq;
using System.Net.Sockets;
using Orders.Comparers;
using static SmartPlugin._Lib.NotificationClient;

namespace SmartPlugin
{
    internal partial class RequestHandler
    {
        /// <summary>
        /// Both the source of requests and the sink for replies; ProcessRequest writes each answer
        /// straight into it, with no framing around the bytes.
        /// </summary>
        private readonly Stream clientStream;
        /// <summary>
        /// Set by a DISPOSE request from the employee PIN, or null if authentication failed. It
        /// stays on this instance for later requests on the same connection and is copied into the
        /// nested handler that handleJS creates.
        /// </summary>
        private ICredentials userCredentials;

        internal RequestHandler(Stream clientStream)
        {
            this.clientStream = clientStream;
        }

        /// <summary>
        /// Answers each request that the terminal sends, one read a request, until it closes the
        /// connection.
        /// </summary>
        internal void Serve()
        {
            // One read fills at most 64 KiB, and whatever a single Read returns is treated as one
            // complete request. The sender's messages must therefore arrive one per read and fit
            // in this buffer.
            byte[] buffer = new byte[65536];
            int read;
            // The loop ends when Read returns 0, which a stream does at end of input, so the
            // method returns once the peer closes the connection.
            while ((read = clientStream.Read(buffer, 0, buffer.Length)) > 0)
                ProcessRequest(Encoding.UTF8.GetString(buffer, 0, read));
        }

        /// <summary>
        /// The CDATA section of a JS-plugin request holds one plain request: a second handler on
        /// the same credentials answers it, and the answer goes back inside CDATA.
        /// </summary>
        string handleJS(XmlDocument document)
        {
            // The nested handler writes its reply into a fresh MemoryStream instead of the network
            // stream, so the reply can be captured and wrapped. A DISPOSE inside the CDATA changes
            // only the nested handler's credentials, not this instance's.
            RequestHandler inner = new RequestHandler(new MemoryStream()) { userCredentials = userCredentials };
            // XPath text() also matches CDATA sections, so this takes the first text node in
            // document order. That is the embedded request when the wrapper element holds nothing
            // else as text.
            inner.ProcessRequest(document.SelectSingleNode("//text()").Value);
            // ToArray returns everything the nested ProcessRequest wrote, since the stream started
            // empty. The bytes are decoded back to a string and placed inside a new CDATA block
            // surrounded by CRLFs.
            return string.Format("\r\n<![CDATA[{0}]]>\r\n", Encoding.UTF8.GetString(((MemoryStream)inner.clientStream).ToArray()));
        }

        #region Requests

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        void ProcessRequest(string request)
        {
            // Stays empty if no switch case matches the Comment attribute, and then an empty reply
            // is written.
            string res = "";
            // Any occurrence of a CDATA opener anywhere in the text switches the request into JS
            // mode. This changes how it is logged, how it is dispatched and how errors are
            // wrapped.
            bool js = request.IndexOf("<![CDATA[") >= 0;
            byte[] response;
            try
            {

                // In the non-JS log line the raw request text fills the Name attribute slot of the
                // printed template.
                if (js) SmartPlugin.Plugin.Log.InfoFormat(SmartPlugin.Plugin.ServLang == "RUS" ? "Входящий запрос JS-плагин:\r\n\r\n{0}\r\n" : "JS-plugin request:\r\n\r\n{0}\r\n", request);
                else SmartPlugin.Plugin.Log.InfoFormat(SmartPlugin.Plugin.ServLang == "RUS" ? "Входящий запрос:\r\n\r\n<{0} {1}=\"{2}\">\r\n" : "Request:\r\n\r\n<{0} {1}=\"{2}\">\r\n", "Command", "Name", request);
                string sSoftware = "", sType = "", sCmd = "", appVersion = "";
                XmlDocument document = new XmlDocument();
                // With no resolver, LoadXml fetches no external DTDs or entities referenced by the
                // request.
                document.XmlResolver = null;
                // An empty or malformed request makes LoadXml throw an XmlException. The outer
                // catch handles it, so the reply is the generic Error command, or the exception
                // message in CDATA when in JS mode.
                document.LoadXml(request);
                if (request.CompareTo(string.Empty) != 0)
                {
                    // A JS request is answered entirely by the nested handler; none of the
                    // attribute parsing below runs for it.
                    if (js) res = handleJS(document);
                    else
                    {
                        // Only the first Command element is read. If there is none, the indexer
                        // returns null and the attribute access throws into the outer catch.
                        XmlNode element = document.GetElementsByTagName("Command")[0];
                        if (element.Attributes != null)
                            foreach (XmlAttribute attribute in element.Attributes)
                            {
                                // Name identifies the calling device. It is echoed in replies and
                                // is the key into Plugin.ABDevices.
                                if (attribute.Name.CompareTo("Name") == 0)
                                {
                                    sSoftware = attribute.Value;
                                }
                                else if (attribute.Name.CompareTo("Type") == 0)
                                {
                                    // The Type attribute lands in sCmd, which is only logged and
                                    // never used for dispatch.
                                    sCmd = attribute.Value;
                                }
                                else if (attribute.Name.CompareTo("Comment") == 0)
                                {
                                    // The Comment attribute lands in sType, and sType is what the
                                    // switch below branches on. For example, Comment="FINDORDER"
                                    // selects the order lookup.
                                    sType = attribute.Value;
                                }
                                else if (attribute.Name.CompareTo("AppVer") == 0)
                                {
                                    appVersion = attribute.Value;
                                }
                            }
                        // The English template adds an @ after each value, so empty fields still
                        // show up in the log. The application version is appended only when AppVer
                        // was sent.
                        SmartPlugin.Plugin.Log.InfoFormat(SmartPlugin.Plugin.ServLang == "RUS" ? "Распарсил Входящий запрос:\r\n\r\n<{0} {1}=\"{2}\">\r\n - {3} - {4} - {5}" : "Request splits:\r\n\r\n<{0} {1}=\"{2}\">\r\n - {3}@ - {4}@ - {5}@", "Command", "Name", sSoftware, sType, sCmd, appVersion == "" ? "" : "(" + appVersion + " version. AB)");
                        // Matching is exact and case-sensitive, so an unknown or differently cased
                        // Comment falls through with an empty reply.
                        switch (sType)
                        {
                            case "REQUEST":
                                // Answers with the device name and the current local time as
                                // formatted by DateTime's default ToString for the current
                                // culture.
                                res = string.Format("<Command Name=\"{0}\" Time=\"{1}\"/>", sSoftware, DateTime.Now);
                                break;
                            case "GETPROPERTIES":
                                // Prefers Config.xml in PluginPath and falls back to the one in
                                // PluginConfigsPath when the first is absent.
                                XmlSettings f = new XmlSettings(File.Exists(SmartPlugin.Plugin.PluginPath + "Config.xml") ? SmartPlugin.Plugin.PluginPath + "Config.xml" : SmartPlugin.Plugin.PluginConfigsPath + "Config.xml");
                                // Defaults are filled in only when neither Config.xml exists. An
                                // existing file with missing keys is not completed here.
                                if (!File.Exists(SmartPlugin.Plugin.PluginPath + "Config.xml") && !File.Exists(SmartPlugin.Plugin.PluginConfigsPath + "Config.xml"))
                                {
                                    if (!f.HasValue("SoftwareVersion", "Config")) f.SetValue("SoftwareVersion", "1.0", "Config");
                                    if (!f.HasValue("ServerHost", "Config")) f.SetValue("ServerHost", "127.0.0.1", "Config");
                                    if (!f.HasValue("Port", "Config")) f.SetValue("Port", "15000", "Config");
                                    if (!f.HasValue("ServerPort", "Config")) f.SetValue("ServerPort", "16000", "Config");
                                    if (!f.HasValue("Enabled", "Config")) f.SetValue("Enabled", "true", "Config");
                                    if (!f.HasValue("Device", "Config")) f.SetValue("Device", "AB", "Config");
                                    if (!f.HasValue("Timeout", "Config")) f.SetValue("Timeout", "120000", "Config");
                                    if (!f.HasValue("PaymentMode", "Mode")) f.SetValue("PaymentMode", "1.0", "Mode");
                                    if (!f.HasValue("Host", "AB")) f.SetValue("Host", "192.168.1.1", "AB");
                                    if (!f.HasValue("Port", "AB")) f.SetValue("Port", "16001", "AB");
                                    if (!f.HasValue("BPHost", "BP")) f.SetValue("BPHost", "192.168.1.2", "BP");
                                    if (!f.HasValue("BPPort", "BP")) f.SetValue("BPPort", "15001", "BP");
                                    if (!f.HasValue("BPTimeout", "BP")) f.SetValue("BPTimeout", "60000", "BP");
                                    if (!f.HasValue("BPParam1", "BP")) f.SetValue("BPParam1", "P1", "BP");
                                    if (!f.HasValue("BPParam2", "BP")) f.SetValue("BPParam2", "P2", "BP");
                                    if (!f.HasValue("BPParam3", "BP")) f.SetValue("BPParam3", "P3", "BP");
                                    if (!f.HasValue("BPParam4", "BP")) f.SetValue("BPParam4", "P4", "BP");
                                    if (!f.HasValue("Flag1", "Flags")) f.SetValue("Flag1", "false", "Flags");
                                    if (!f.HasValue("Flag2", "Flags")) f.SetValue("Flag2", "false", "Flags");
                                    if (!f.HasValue("StateChange", "Payment")) f.SetValue("StateChange", "1", "Payment");
                                    if (!f.HasValue("StatePayment", "Payment")) f.SetValue("StatePayment", "2", "Payment");
                                    if (!f.HasValue("ABPaymentName", "Payment")) f.SetValue("ABPaymentName", "Банковская карта", "Payment");
                                }
                                // Built-in values used when the configuration lacks a key. The
                                // config lookups below overwrite them one by one.
                                string sVersion = "1.0";
                                string sABHost3000 = "192.168.1.1";
                                int sABPort3000 = 12012;
                                string sNumStateChange = "1";
                                string sNumStatePayment = "2";
                                string sPaymentMode = "1.0";
                                string sDevice = "";
                                try
                                {
                                    if (f.HasValue("Device", "Config")) sDevice = f.GetValue("Device", "Config");
                                    if (f.HasValue("SoftwareVersion", "Config")) sVersion = f.GetValue("SoftwareVersion", "Config");
                                    if (f.HasValue("Host", "AB")) sABHost3000 = f.GetValue("Host", "AB");
                                    // A Port value under AB that is not a valid integer is ignored
                                    // by the empty catch, leaving the built-in 12012.
                                    if (f.HasValue("Port", "AB"))
                                    {
                                        try
                                        {
                                            sABPort3000 = Convert.ToInt32(f.GetValue("Port", "AB"));
                                        }
                                        catch
                                        {
                                        }
                                    }
                                    if (f.HasValue("StateChange", "Payment")) sNumStateChange = f.GetValue("StateChange", "Payment");
                                    if (f.HasValue("StatePayment", "Payment")) sNumStatePayment = f.GetValue("StatePayment", "Payment");
                                    if (f.HasValue("PaymentMode", "Mode")) sPaymentMode = f.GetValue("PaymentMode", "Mode");
                                    // The payment name is stored on the shared Plugin object,
                                    // where PAYMENT later uses it only in error messages.
                                    if (f.HasValue("ABPaymentName", "Payment")) SmartPlugin.Plugin.ABPaymentName = f.GetValue("ABPaymentName", "Payment");
                                }
                                catch (Exception configEx)
                                {
                                    // A failure part way through keeps whatever values were read
                                    // before it and the built-in values for the rest, and is also
                                    // shown to the operator when OperationService exists.
                                    SmartPlugin.Plugin.Log.Error(SmartPlugin.Plugin.ServLang == "RUS" ? "Ошибка при чтении файла Config.xml" : "Error of the Config.xml", configEx);
                                    if (SmartPlugin.Plugin.OperationService != null) SmartPlugin.Plugin.OperationService.AddErrorMessage(SmartPlugin.Plugin.ServLang == "RUS" ? "Ошибка при чтении файла Config.xml" : "Error of the Config.xml");
                                }
                                try
                                {
                                    // An empty Device setting is replaced by the host restaurant's
                                    // company name. If OperationService is null, this throws and
                                    // is only logged, leaving the device name empty.
                                    if (sDevice.Length == 0) sDevice = SmartPlugin.Plugin.OperationService.GetHostRestaurant().CompanyName;
                                }
                                catch (Exception deviceEx)
                                {
                                    SmartPlugin.Plugin.Log.Error(SmartPlugin.Plugin.ServLang == "RUS" ? "Ошибка при получении имени устройства" : "Error of the device name", deviceEx);
                                }

                                TcpClient client = null;
                                try
                                {
                                    // Reset clears any signal left over from an earlier request,
                                    // so the wait below reflects only this connection attempt.
                                    connectDone.Reset();
                                    client = new TcpClient();
                                    SmartPlugin.Plugin.Log.Info((SmartPlugin.Plugin.ServLang == "RUS" ? "Попытка подключения к АБ-серверу по IP-адресу" : "Trying to connect to AB-server IP") + "...");
                                    // The client is passed as the async state so the callback can
                                    // complete the connect on the same object.
                                    client.BeginConnect(sABHost3000, sABPort3000, new AsyncCallback(ConnectCallback), client);
                                    // WaitOne returns false after 20 000 ms without a signal. In
                                    // that case the client is closed and the reply uses the
                                    // configured or built-in values.
                                    if (connectDone.WaitOne(20000, false))
                                    {
                                        // A signal alone does not mean success; the isConnected
                                        // flag decides whether the query is sent.
                                        if (isConnected)
                                        {
                                            // The request is one XML Command line ending in CRLF,
                                            // of the same shape this handler itself accepts.
                                            byte[] bytByteCommand = System.Text.Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"UTF-8\" ?><Command Name=\"kkmsrv\" Type=\"GETPROPERTIES\"></Command>\r\n");
                                            NetworkStream networkStream = client.GetStream();
                                            networkStream.Write(bytByteCommand, 0, bytByteCommand.Length);
                                            byte[] bytResponseBuffer = new byte[1024];
                                            // A single Read of at most 1024 bytes is taken as the
                                            // whole answer. A longer answer, or one split across
                                            // packets, is truncated here.
                                            int bytRead = networkStream.Read(bytResponseBuffer, 0, bytResponseBuffer.Length);
                                            string responseData = System.Text.Encoding.UTF8.GetString(bytResponseBuffer, 0, bytRead);
                                            SmartPlugin.Plugin.Log.Info((SmartPlugin.Plugin.ServLang == "RUS" ? "<GetProperties>с АБ пришло:" : "<GetProperties>response:") + "\r\n" + responseData);
                                            networkStream.Close();
                                            client.Close();
                                            // The answer is parsed only if it mentions
                                            // NumStateChange. Otherwise the configured state
                                            // numbers are kept.
                                            if (responseData.IndexOf("<NumStateChange>") >= 0)
                                            {
                                                XmlDocument responseDocument = new XmlDocument();
                                                responseDocument.XmlResolver = null;
                                                responseDocument.LoadXml(responseData);
                                                if (responseData.CompareTo(string.Empty) != 0)
                                                {
                                                    XmlNode commandNode = responseDocument.GetElementsByTagName("Command")[0];
                                                    // Only direct children of the first Command element
                                                    // are inspected. The text of the first child of each
                                                    // matching node becomes the new value.
                                                    foreach (XmlNode node in commandNode.ChildNodes)
                                                    {
                                                        if (node.Name.CompareTo("NumStateChange") == 0)
                                                        {
                                                            sNumStateChange = node.FirstChild.Value;
                                                            // Values from the server are written back into the
                                                            // configuration, so later GETPROPERTIES calls start
                                                            // from them even when the server is unreachable.
                                                            f.SetValue("StateChange", sNumStateChange, "Payment");
                                                        }
                                                        else if (node.Name.CompareTo("NumStatePayment") == 0)
                                                        {
                                                            sNumStatePayment = node.FirstChild.Value;
                                                            f.SetValue("StatePayment", sNumStatePayment, "Payment");
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        client.Close();
                                    }
                                }
                                catch
                                {
                                }
                                finally
                                {
                                    // Runs on every path, so a client already closed above is
                                    // closed a second time; TcpClient tolerates repeated Close.
                                    if (client != null) client.Close();
                                }
                                // The PaymentName attribute is filled from sPaymentMode, the
                                // Mode/PaymentMode setting, and not from ABPaymentName.
                                res = string.Format("<Command Name=\"{0}\" SoftwareVersion=\"{1}\" HostIP=\"{2}\" Port3000=\"{3}\" StateChange=\"{4}\" Payment=\"{5}\" Device=\"{6}\" PaymentName=\"{7}\"/>", sSoftware, sVersion, sABHost3000, sABPort3000, sNumStateChange, sNumStatePayment, sDevice, sPaymentMode);
                                break;
                            case "DISPOSE":
                                // The Employee element's text is the PIN. Without that element the
                                // indexer yields null and the request fails in the outer catch.
                                var employeePin = document.GetElementsByTagName("Employee")[0].InnerText;

                                try
                                {
                                    // On any authentication failure the credentials are cleared,
                                    // so a stale login from an earlier DISPOSE on this connection
                                    // is not reused.
                                    userCredentials = SmartPlugin.Plugin.OperationService.AuthenticateByPin(employeePin);
                                }
                                catch (Exception authEx)
                                {
                                    userCredentials = null;
                                    SmartPlugin.Plugin.Log.Error(SmartPlugin.Plugin.ServLang == "RUS" ? "Не смог получить список пользователей." : "Couldn't get users list.", authEx);
                                }

                                // ABDevices and ABPins are parallel lists, and index i of one
                                // matches index i of the other. A new device appends to both, and
                                // a known device has its PIN replaced, even when authentication
                                // just failed.
                                if (!SmartPlugin.Plugin.ABDevices.Contains(sSoftware))
                                {
                                    SmartPlugin.Plugin.ABDevices.Add(sSoftware);
                                    SmartPlugin.Plugin.ABPins.Add(employeePin);
                                }
                                else
                                {
                                    SmartPlugin.Plugin.ABPins[SmartPlugin.Plugin.ABDevices.IndexOf(sSoftware)] = employeePin;
                                }

                                if (userCredentials != null)
                                {
                                    IUser user = SmartPlugin.Plugin.OperationService.GetUser(userCredentials);

                                    SmartPlugin.Plugin.Log.InfoFormat(SmartPlugin.Plugin.ServLang == "RUS" ? "Пользователь {0} зашел в SBMenu({1})" : "User {0} logged into SBMenu({1})", employeePin, user.Name);
                                    // The user's name is sent as Base64 of its UTF-8 bytes. For
                                    // example, "Ann" becomes "QW5u".
                                    string name64 = System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(user.Name));
                                    string tables = "";

                                    // When Sections is null or has no entries, no case below
                                    // assigns res, and the reply is empty.
                                    if (SmartPlugin.Plugin.Sections != null)
                                    {
                                        foreach (IRestaurantSection section in SmartPlugin.Plugin.Sections)
                                        {
                                            try
                                            {
                                                // Sorts each section's table list in place with the
                                                // shared table comparer before the tables are
                                                // listed.
                                                section.Tables.Sort(EntityComparers.CompareTables);
                                                if (section.Tables != null)
                                                {
                                                    int sectionLength = section.Tables.Count;
                                                    for (int i = 0; i < sectionLength; i++)
                                                    {
                                                        int index = -1;
                                                        // The scan does not stop at a match, so the last
                                                        // order in AllOrders for this table that is neither
                                                        // deleted nor closed wins. The state check ignores
                                                        // case.
                                                        for (int j = 0; j < SmartPlugin.Plugin.AllOrders.Count; j++)
                                                        {
                                                            if (section.Tables[i].Id.ToString() == SmartPlugin.Plugin.AllOrders[j].TableId && SmartPlugin.Plugin.AllOrders[j].State.ToLower() != "deleted" && SmartPlugin.Plugin.AllOrders[j].State.ToLower() != "closed")
                                                            {
                                                                index = j;
                                                            }
                                                        }
                                                        string status = index == -1 ? "" : SmartPlugin.Plugin.AllOrders[index].State;
                                                        // A table is listed only when it has such an order
                                                        // and that order's state is not exactly "NewOrder".
                                                        // For example, a table whose only open order is
                                                        // "NewOrder" is left out.
                                                        if (status != "NewOrder" && status != "") tables += "<table num=\"" + section.Tables[i].Number + "\"/>";
                                                    }
                                                }
                                                // res is rebuilt after every section, but tables
                                                // keeps growing across sections. The reply left
                                                // after the loop therefore carries the tables of all
                                                // sections processed so far.
                                                res = string.Format("<Command Name=\"{0}\" Employee=\"{1}\" Name64=\"{2}\">{3}</Command>", sSoftware, employeePin, name64, tables);
                                            }
                                            catch (Exception e)
                                            {
                                                // A failing section sets CloseAB, but a later
                                                // section that succeeds overwrites res again.
                                                res = "<Command Name=\"" + sSoftware + "\" Command=\"CloseAB\"/>";
                                                SmartPlugin.Plugin.Log.Error(SmartPlugin.Plugin.ServLang == "RUS" ? "Ошибка при получении плана зала" : "Error of the halls.", e);
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // Failed authentication answers CloseAB, after the device and
                                    // PIN have already been recorded above.
                                    SmartPlugin.Plugin.Log.ErrorFormat(SmartPlugin.Plugin.ServLang == "RUS" ? "Не смог зайти из рабочего места АБ кассиром:{0}" : "Couldn't log from arm of the AB: {0}", employeePin);
                                    res = "<Command Name=\"" + sSoftware + "\" Command=\"CloseAB\"/>";
                                }
                                break;
                            case "FINDORDER":
                                // The CheckNum text is compared with each order's number rendered
                                // by ToString, so "0042" would not match order 42.
                                var checkNum = document.GetElementsByTagName("CheckNum")[0].InnerText;
                                var getOrders = SmartPlugin.Plugin.OperationService.GetOrders();
                                int foundOrderIndex = -1;
                                // Like the table scan, this keeps the last live matching order,
                                // skipping statuses that are deleted or closed in any case.
                                for (int i = 0; i < getOrders.Count; i++)
                                {
                                    if (checkNum == OrderHelper.GetOrder(getOrders[i]).Number.ToString() && getOrders[i].Status.ToString().ToLower() != "deleted" && getOrders[i].Status.ToString().ToLower() != "closed")
                                    {
                                        foundOrderIndex = i;
                                    }
                                }

                                try
                                {
                                    IOrder desiredOrder = null;
                                    // When no order matched, the index stays -1 and the reply is
                                    // CloseOrder.
                                    if (foundOrderIndex >= 0)
                                    {
                                        desiredOrder = getOrders[foundOrderIndex];
                                    }
                                    if (desiredOrder != null)
                                    {
                                        string openTimeString = desiredOrder.OpenTime.ToShortTimeString();

                                        List<IOrderItemGuest> guests = SmartPlugin.Plugin.OperationService.GetGuestsByOrder(desiredOrder);
                                        string numberGuests = guests.Count.ToString();

                                        List<IOrderItemProduct> products = SmartPlugin.Plugin.OperationService.GetProductsByOrder(desiredOrder);
                                        string numberProducts = products.Count.ToString();

                                        string sCheckSum = desiredOrder.FullSum.ToString(SmartPlugin.Plugin.culture);
                                        // CheckRest is the difference between the full and result
                                        // sums, formatted with Plugin.culture. For example,
                                        // FullSum 1000 and ResultSum 900 give "100".
                                        string sCheckSumResult = (desiredOrder.FullSum - desiredOrder.ResultSum).ToString(SmartPlugin.Plugin.culture);

                                        List<IPaymentItem> payments = SmartPlugin.Plugin.OperationService.GetPaymentsByOrder(desiredOrder);
                                        string isPaid = "false";
                                        // OrderStatus is "true" as soon as any payment on the
                                        // order is of the External kind, whatever its amount.
                                        if (payments.Any(p => p.Type.Kind == PaymentTypeKind.External)) isPaid = "true";
                                        // The reply is built before the guest step below, so it
                                        // stands unless that step fails with the specific message
                                        // checked in the catch.
                                        res = string.Format("<Command Name=\"{0}\" Order=\"{1}\" OrderID=\"{2}\" OpenTime=\"{3}\" Guests=\"{4}\" Products=\"{5}\" CheckSum=\"{6}\" CheckRest=\"{7}\" OrderStatus=\"{8}\"/>", sSoftware, checkNum, OrderHelper.GetOrder(desiredOrder).Id, openTimeString, numberGuests, numberProducts, sCheckSum, sCheckSumResult, isPaid);

                                        try
                                        {
                                            // The PIN comes from the slot in ABPins matching this
                                            // device. A device that never sent DISPOSE gets index
                                            // -1 here, and the resulting exception lands in the
                                            // catch below.
                                            ICredentials credentials = SmartPlugin.Plugin.OperationService.AuthenticateByPin(SmartPlugin.Plugin.ABPins[SmartPlugin.Plugin.ABDevices.IndexOf(sSoftware)].ToString());
                                            // Adds a guest and removes it again with the device's
                                            // credentials, leaving the guest count unchanged. The
                                            // pair only succeeds if the order can still be edited
                                            // under these credentials.
                                            IOrderItemGuest addGuest = SmartPlugin.Plugin.OperationService.AddOrderGuest(null, desiredOrder, credentials);
                                            SmartPlugin.Plugin.OperationService.DeleteOrderGuest(desiredOrder, addGuest, credentials);
                                        }
                                        catch (Exception ex)
                                        {
                                            // Only an exception whose message contains the
                                            // remote-procedure-call-unavailable text, in any case,
                                            // changes the reply to CloseOrder. Any other failure
                                            // keeps the order details reply.
                                            if (ex.Message.ToLower().IndexOf("недоступен удаленный процедурный вызов") >= 0)
                                            {
                                                if (SmartPlugin.Plugin.OperationService != null)
                                                {
                                                    string mesg = string.Format(SmartPlugin.Plugin.ServLang == "RUS" ? "Отменен заказ №{0} закрытый пользователем {1}." : "Deleted order No.{0} of closed user {1}.", desiredOrder.Number, checkNum);
                                                    SmartPlugin.Plugin.OperationService.AddErrorMessage(mesg);
                                                }

                                                res = "<Command Name=\"kkmsrv\" Command=\"CloseOrder\"/>";
                                            }
                                        }
                                    }
                                    else
                                    {
                                        res = "<Command Name=\"kkmsrv\" Command=\"CloseOrder\"/>";
                                    }
                                }
                                catch (Exception ex)
                                {
                                    SmartPlugin.Plugin.Log.Error(SmartPlugin.Plugin.ServLang == "RUS" ? "Ошибка при получении заказа" : "Error of the order", ex);
                                    // Failures while reading the order, its guests, products or
                                    // payments answer with the generic Error command.
                                    res = "<Command Name=\"kkmsrv\" Command=\"Error\"/>";
                                }
                                break;
                            case "PAYMENT":
                                // Both elements are read before the try. A missing CheckNum or
                                // SumPayment therefore fails through the outer catch, not the
                                // payment catch below.
                                var tmpOrderNumber = document.GetElementsByTagName("CheckNum")[0].InnerText;
                                var sumPaymentText = document.GetElementsByTagName("SumPayment")[0].InnerText;
                                var ordersToPay = SmartPlugin.Plugin.OperationService.GetOrders();
                                int orderToPayIndex = -1;
                                // Same lookup rule as FINDORDER: the last live order whose number
                                // text matches.
                                for (int i = 0; i < ordersToPay.Count; i++)
                                {
                                    if (tmpOrderNumber == OrderHelper.GetOrder(ordersToPay[i]).Number.ToString() && ordersToPay[i].Status.ToString().ToLower() != "deleted" && ordersToPay[i].Status.ToString().ToLower() != "closed")
                                    {
                                        orderToPayIndex = i;
                                    }
                                }

                                try
                                {
                                    if (orderToPayIndex >= 0)
                                    {
                                        // Requires an earlier DISPOSE from this device name.
                                        // Otherwise IndexOf gives -1, the lookup throws, and the
                                        // payment catch answers Error.
                                        ICredentials credentials = SmartPlugin.Plugin.OperationService.AuthenticateByPin(SmartPlugin.Plugin.ABPins[SmartPlugin.Plugin.ABDevices.IndexOf(sSoftware)].ToString());
                                        IPaymentType paymentType;
                                        try
                                        {
                                            // Takes the last payment type of External kind, not
                                            // one selected by ABPaymentName. If there is none,
                                            // Last throws InvalidOperationException.
                                            paymentType = SmartPlugin.Plugin.OperationService.GetPaymentTypes().Last(p => p.Kind == PaymentTypeKind.External);
                                        }
                                        catch (Exception paymentTypeEx)
                                        {
                                            if (SmartPlugin.Plugin.OperationService != null) SmartPlugin.Plugin.OperationService.AddErrorMessage(SmartPlugin.Plugin.ServLang == "RUS" ? "Не указан способ оплаты: " + SmartPlugin.Plugin.ABPaymentName + ". Поиск способа оплаты выполняется по ее внешнему типу. В конфигурации универсального iikosmarthall плагина необходимо указать существующий в сети юрлиц способ оплаты" : "No payment method: " + SmartPlugin.Plugin.ABPaymentName + ". Payment metod must be external type. Setup payment methods in ExampleSmartPlugin");
                                            SmartPlugin.Plugin.Log.Error(SmartPlugin.Plugin.ServLang == "RUS" ? "Не указан способ оплаты: " + SmartPlugin.Plugin.ABPaymentName + ". Поиск способа оплаты выполняется по ее внешнему типу. В конфигурации универсального iikosmarthall плагина необходимо указать существующий в сети юрлиц способ оплаты" : "No payment method: " + SmartPlugin.Plugin.ABPaymentName + ". Payment metod must be external type. Setup payment methods in ExampleSmartPlugin", paymentTypeEx);
                                            res = "<Command Name=\"kkmsrv\" Command=\"Error\"/>";
                                            // This break leaves the switch, so no payment is added
                                            // and the Error reply set above is written.
                                            break;
                                        }


                                        // The literal text "NumStateChange" means pay the order's
                                        // whole ResultSum. Any other text is parsed as a decimal
                                        // with Plugin.culture, and a parse failure lands in the
                                        // payment catch.
                                        decimal sumPayment = sumPaymentText == "NumStateChange" ? ordersToPay[orderToPayIndex].ResultSum : Convert.ToDecimal(sumPaymentText, SmartPlugin.Plugin.culture);
                                        SmartPlugin.Plugin.Log.InfoFormat(SmartPlugin.Plugin.ServLang == "RUS" ? "Способ оплаты:\"{0}\". Внесение наличных в размере {2} в заказ №{1}"
                                            : "Payment metod:\"{0}\". External Cash» in the amount of {2} to order No. {1}",
                                            paymentType.Name, ordersToPay[orderToPayIndex].Number,
                                            sumPayment);
                                        // Adds one payment item for the computed amount to the
                                        // matched order, using the device's credentials.
                                        SmartPlugin.Plugin.OperationService.AddPaymentItem(
                                            sumPayment,
                                            null,
                                            paymentType,
                                            ordersToPay[orderToPayIndex],
                                            credentials
                                            );

                                        // After a successful payment the reply is CloseOrder under
                                        // the caller's device name, whereas the failure replies
                                        // use kkmsrv.
                                        res = "<Command Name=\"" + sSoftware + "\" Command=\"CloseOrder\"/>";
                                    }
                                    else
                                    {
                                        // A missing order is reported to the operator and in the
                                        // log, and is answered with CloseOrder, not Error.
                                        if (SmartPlugin.Plugin.OperationService != null) SmartPlugin.Plugin.OperationService.AddErrorMessage(SmartPlugin.Plugin.ServLang == "RUS" ? "Операция внесения оплаты для заказа №" + tmpOrderNumber + " невозможна: заказа не существует." : "Operation of pasyment for order No" + tmpOrderNumber + " is impossible: the order doesn't exist.");
                                        SmartPlugin.Plugin.Log.ErrorFormat(SmartPlugin.Plugin.ServLang == "RUS" ? "Операция внесения оплаты для заказа №{0} невозможна: заказа не существует." : "Operation of pasyment for order No. {0} is impossible: the order doesn't exist.", tmpOrderNumber);
                                        res = "<Command Name=\"kkmsrv\" Command=\"CloseOrder\"/>";
                                    }
                                }
                                catch (Exception exp)
                                {
                                    if (SmartPlugin.Plugin.OperationService != null) SmartPlugin.Plugin.OperationService.AddErrorMessage(SmartPlugin.Plugin.ServLang == "RUS" ? "Ошибка при внесении оплаты по заказу!" : "Error while payment order!");
                                    SmartPlugin.Plugin.Log.Error(SmartPlugin.Plugin.ServLang == "RUS" ? "Ошибка при внесении оплаты по заказу!" : "Error while payment order!", exp);
                                    res = "<Command Name=\"kkmsrv\" Command=\"Error\"/>";
                                }
                                break;
                        }
                    }
                }
                else
                {
                    // Reached only when the request compares unequal to the empty string fails,
                    // meaning the text is exactly empty.
                    SmartPlugin.Plugin.Log.Error(SmartPlugin.Plugin.ServLang == "RUS" ? "Неверный формат запроса:" + request : "Wrong query:" + request);
                    if (js) res = string.Format("\r\n<![CDATA[{0}]]>\r\n", string.Format(SmartPlugin.Plugin.ServLang == "RUS" ? "Неверный формат запроса: <{0} {1}=\"{2}\">" : "Wrong query: <{0} {1}=\"{2}\">", "Command", "Name", request));
                    else res = "<Command Name=\"kkmsrv\" Command=\"Error\"/>";
                }
            }
            catch (Exception requestEx)
            {
                SmartPlugin.Plugin.Log.Error(SmartPlugin.Plugin.ServLang == "RUS" ? "Ошибка при обработке запроса" : "Error of the query.", requestEx);
                // In JS mode the exception message goes back inside CDATA. Otherwise the caller
                // receives the generic Error command.
                res = js ? string.Format("\r\n<![CDATA[{0}]]>\r\n", requestEx.Message) : "<Command Name=\"kkmsrv\" Command=\"Error\"/>";
            }
            SmartPlugin.Plugin.Log.Info(SmartPlugin.Plugin.ServLang == "RUS" ? "Ответ на входящий запрос:" + res : "Response to the request: " + res);
            // The reply is written as raw UTF-8 with no terminator or length prefix. For a nested
            // JS handler these bytes go to its MemoryStream and are wrapped by handleJS.
            response = System.Text.Encoding.UTF8.GetBytes(res);
            clientStream.Write(response, 0, response.Length);

        }



        #endregion Requests
    }
}
