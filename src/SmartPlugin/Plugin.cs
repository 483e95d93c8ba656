/*
 * Entry point that the Resto.Front.Api V4 host loads as a front plugin. The static constructor
 * reads the cloud server address from Config.xml beside the assembly and records the assembly
 * version. The instance constructor then opens a dated log file, records the UI language, builds
 * the section list, rebuilds the orders list and subscribes to order changes. It also starts a TCP
 * listener that serves each terminal on its own background thread, a one-minute timer that rolls
 * the log at date change, and a notification client. Dispose stops all of these; most state is
 * public and static, shared with the rest of the plugin.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.ServiceModel;
using System.Collections;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Security.Permissions;
using System.Xml.Linq;
using Microsoft.Win32;
using Resto.Front.Api.V4;
using Resto.Front.Api.V4.Attributes;
using Resto.Front.Api.V4.Data.Brd;
using Resto.Front.Api.V4.Data.Organization;
using JetBrains.Annotations;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;
using SmartPlugin;
using SmartPlugin._Lib;
using Environment = System.Environment;

namespace SmartPlugin
{
    using System = global::System;
    using Timer = System.Timers.Timer;
    using System.Threading;

    [PluginLicenseModuleId(28006618)]
    public sealed class Plugin : MarshalByRefObject, IFrontPlugin, IDisposable
    {
        /// <summary>
        /// Set once in the static constructor from the CloudServer value of Config.xml;
        /// Common.CheckForUpdate uses it as the address of the update service.
        /// </summary>
        public static readonly string CloudServer;
        public static readonly string PluginPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        public static readonly string PluginName = Assembly.GetExecutingAssembly().GetName().Name;
        /// <summary>
        /// The folder of the plugin with a trailing separator, so that Config.xml beside the
        /// plugin is read and written.
        /// </summary>
        public static readonly string PluginConfigsPath = PluginPath + Path.DirectorySeparatorChar;
        public static readonly string ConfigPath;
        public static readonly string EntitiesStoragePath;
        /// <summary>
        /// Paths beside the plugin where Common.CheckForUpdate writes the updater and the new
        /// plugin before starting the updater.
        /// </summary>
        public static readonly string plug_updater = Path.Combine(PluginPath, "PluginUpdater.exe");
        public static readonly string new_plugin = Path.Combine(PluginPath, PluginName + ".new.dll");
        private Timer timer;
        /// <summary>
        /// Date of the current log file: OpenLogFile builds the file name from it, and NightLog
        /// compares it with today to decide when to switch.
        /// </summary>
        public static DateTime _logDate = DateTime.Now;
        public static DateTime _refTime = DateTime.Now;
        public static bool _refsUpdating;
        public static XElement StopXML;
        public static MemoryStream Clients;
        public static readonly List<IReserve> Banquets = new List<IReserve>();
        public static IDisposable subscription;
        public static List<Notification> Notifications = new List<Notification>();
        public static List<Section> Sections;
        public static readonly List<WaiterCredentials> waiterCreds = new List<WaiterCredentials>();
        public static List<OrdersList> AllOrders = new List<OrdersList>();
        public static ArrayList ABPins = new ArrayList();
        public static ArrayList ABDevices = new ArrayList();
        public static string ABPaymentName;
        public static int MenuRevision = 0;
        public static int StopListRevision = 0;
        public static int ClientsRevision = 0;
        public static int BanquetsRevision = 1;
        public static string AndrProt;
        public static string WindProt;
        public static string MonProt;
        public static bool DebugMode;
        public static bool GetBanquets = true;
        public static bool PayOnWaiter = true;
        public static List<SousChefList> SousChef = new List<SousChefList>();
        /// <summary>
        /// Shared by the accept thread, every serving thread and Dispose; each access locks on the
        /// list itself.
        /// </summary>
        private static List<TcpClient> connectedClients = new List<TcpClient>();
        public static CultureInfo culture;
        public static string PluginVersion;
        public static DateTime OrdTime = DateTime.Now;
        public static string BraratroVersion = "";
        private static string lastMessage = "";
        public static bool SmartControlUploaded = false;
        public static List<IOrderType> OrderTypes = new List<IOrderType>();
        /// <summary>
        /// Cleared by Dispose; the accept loop checks it, and Serve logs connection errors only
        /// while it is still set.
        /// </summary>
        public static bool pluginWorking = true;
        private TcpListener listener;
        public static IDisposable ObservableTimer;
        public static IOperationService OperationService;
        public static ILog Log = LogManager.GetLogger(typeof(Plugin));

        /// <summary>
        /// Reads SmartPlugin.Log.ServLang, which the constructor sets from the current UI culture.
        /// </summary>
        public static string ServLang
        {
            get { return SmartPlugin.Log.ServLang; }
        }

        /// <summary>
        /// Static, so the static NightLog can reopen it; OpenLogFile assumes the constructor has
        /// already created it.
        /// </summary>
        private static FileAppender logFile;
        private NotificationClient notificationClient;

        static Plugin()
        {
            CloudServer = new XmlSettings(PluginConfigsPath + "Config.xml").GetValue("CloudServer", "Config");
            PluginVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        /// <summary>
        /// OperationService is set first because the section list needs it, and the appender is
        /// given its file before log4net is configured with it. A non-numeric Port value in
        /// Config.xml makes Convert.ToInt32 throw, so construction stops before the listener
        /// starts.
        /// </summary>
        public Plugin()
        {
            OperationService = PluginContext.Operations;
            logFile = new FileAppender { Layout = new PatternLayout("%date %-5level %message%newline") };
            OpenLogFile();
            BasicConfigurator.Configure(LogManager.GetRepository(Assembly.GetExecutingAssembly()), logFile);
            SmartPlugin.Log.ServLang = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
            pluginWorking = true;
            Sections = OperationService.GetRestaurantSections().Select(section => new Section { RestaurantSection = section }).ToList();
            // Builds the orders list once at start; the subscription below rebuilds it only when
            // an order changes.
            Threads.OrdersListRebuild(false);
            Subscription();
            listener = new TcpListener(IPAddress.Any, Convert.ToInt32(new XmlSettings(PluginConfigsPath + "Config.xml").GetValue("Port", "Config")));
            listener.Start();
            new Thread(AcceptClients) { IsBackground = true }.Start();
            // One tick every 60000 ms, so a new day's log file opens within about a minute of the
            // date change.
            timer = new Timer(60000);
            timer.Elapsed += (sender, e) => NightLog();
            timer.Start();
            notificationClient = new NotificationClient();
            notificationClient.Start();
        }

        /// <summary>
        /// Each accepted client is added to connectedClients before its thread starts, so Dispose
        /// can close it. When Dispose stops the listener, the blocked AcceptTcpClient throws
        /// SocketException and the loop ends.
        /// </summary>
        private void AcceptClients()
        {
            try
            {
                while (pluginWorking)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    lock (connectedClients) connectedClients.Add(client);
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException)
            {
                // Dispose stopped the listener.
            }
        }

        /// <summary>
        /// Runs one RequestHandler over the client's stream until it returns or throws. The finally
        /// block always removes and closes the client, whether the connection ended normally,
        /// failed or was closed by Dispose.
        /// </summary>
        private static void Serve(TcpClient client)
        {
            try
            {
                new RequestHandler(client.GetStream()).Serve();
            }
            catch (Exception ex)
            {
                if (pluginWorking) Log.Error("Terminal connection failed.", ex);
            }
            finally
            {
                lock (connectedClients) connectedClients.Remove(client);
                client.Close();
            }
        }

        public static void Subscription()
        {
            // Every OrderChanged notification rebuilds the whole orders list; the returned handle
            // is kept so Dispose can end it.
            subscription = PluginContext.Notifications.OrderChanged.Subscribe(order => Threads.OrdersListRebuild(false));
        }

        /// <summary>
        /// When the date has changed since _logDate, the log goes on in a file for the new day.
        /// </summary>
        public static void NightLog()
        {
            // Only the date parts are compared, so a tick just after midnight sees a new date and
            // reopens the log, while later ticks that day return here.
            if (_logDate.Date == DateTime.Now.Date) return;
            _logDate = DateTime.Now;
            OpenLogFile();
        }

        private static void OpenLogFile()
        {
            // The file is named PluginName_yyyy-MM-dd.log; log4net opens the newly set file only
            // after ActivateOptions.
            logFile.File = Path.Combine(PluginPath, PluginName + "_" + _logDate.ToString("yyyy-MM-dd") + ".log");
            logFile.ActivateOptions();
        }

        /// <summary>
        /// pluginWorking is cleared first, so errors from closing sockets are not logged. Stopping
        /// the listener ends the accept loop, and closing each client under the lock ends its
        /// serving thread; resetting the repository detaches the log appender.
        /// </summary>
        public void Dispose()
        {
            pluginWorking = false;
            notificationClient.Stop();
            timer.Dispose();
            subscription.Dispose();
            listener.Stop();
            lock (connectedClients)
            {
                foreach (TcpClient client in connectedClients) client.Close();
                connectedClients.Clear();
            }
            LogManager.GetRepository(Assembly.GetExecutingAssembly()).ResetConfiguration();
        }
    }
}
