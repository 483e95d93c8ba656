/*
 * Holds two static helpers. Common asks a WCF update service for a newer build of this plugin by
 * name and version, writes the returned updater and plugin beside the assembly, and launches the
 * updater elevated. Log writes through Plugin.Log, prefixing each message with the caller's member
 * name and line, which the compiler fills in. Its lang overloads choose Russian or English text
 * from ServLang and format it with up to five arguments or an array.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using System.Windows;
using JetBrains.Annotations;
using Microsoft.Win32;
using Resto.Front.Api;
using serviceLib;
using Environment = System.Environment;
using Version = System.Version;

namespace SmartPlugin
{
    public static class Common
    {
        /// <summary>
        /// Asks the plugin service at Plugin.CloudServer for a newer version of this plugin; when
        /// there is one, writes the updater and the new plugin beside the plugin and starts the
        /// updater.
        /// </summary>
        public static void CheckForUpdate()
        {
            // The channel is cast to IPluginUpdateService, so it must implement that contract.
            IClientChannel channel = ConnectWCF.GetClientChannel<IPluginUpdateService>(Plugin.CloudServer);
            PluginUpdate update;
            try
            {
                update = ((IPluginUpdateService)channel).GetPluginUpdate(Plugin.PluginName, Plugin.PluginVersion);
            }
            finally
            {
                // Runs whether the call returned or threw; an exception from the call still
                // reaches the caller of CheckForUpdate.
                channel.Abort();
            }
            // With no update, nothing is written or started.
            if (!update.HasUpdate) return;
            Log.Info(update.Message);
            // File.WriteAllBytes replaces existing files; the updater is started only after both
            // files are written.
            File.WriteAllBytes(Plugin.plug_updater, update.Updater.ToArray());
            File.WriteAllBytes(Plugin.new_plugin, update.Plugin.ToArray());
            RunAsAdmin(Plugin.new_plugin);
        }

        /// <summary>
        /// Starts the updater elevated, with the new plugin's path.
        /// </summary>
        public static void RunAsAdmin(string plu)
        {
            // Verb "runas" with UseShellExecute asks Windows to run the updater elevated. The path
            // is quoted so that spaces stay within one argument, and a declined elevation makes
            // Process.Start throw.
            Process.Start(new ProcessStartInfo(Plugin.plug_updater, "\"" + plu + "\"") { Verb = "runas", UseShellExecute = true });
        }
    }

    /// <summary>
    /// Writes to the plugin's log (Plugin.Log) with the caller's member name and line, and picks
    /// the text of the plugin's language.
    /// </summary>
    public static class Log
    {
        /// <summary>
        /// The plugin's language, set at start: lang gives the Russian text when it starts with
        /// "ru", and the English text otherwise. Plugin.ServLang reads it.
        /// </summary>
        public static string ServLang;

        /// <summary>
        /// The compiler fills memberName and sourceLineNumber at the call site, so callers pass
        /// only the message and exception.
        /// </summary>
        public static void Error([NotNull] string message, [NotNull] Exception exception, [CallerMemberName] string memberName = "", [CallerLineNumber] int sourceLineNumber = 0)
        {
            Plugin.Log.Error(Where(memberName, sourceLineNumber) + message, exception);
        }

        /// <summary>
        /// Uses the exception's own Message as the logged text.
        /// </summary>
        public static void Error([NotNull] Exception exception, [CallerMemberName] string memberName = "", [CallerLineNumber] int sourceLineNumber = 0)
        {
            Plugin.Log.Error(Where(memberName, sourceLineNumber) + exception.Message, exception);
        }

        public static void Error(
            [NotNull] string message,
            [CallerMemberName] string memberName = "",
            [CallerLineNumber] int sourceLineNumber = 0)
        {
            Plugin.Log.Error(Where(memberName, sourceLineNumber) + message);
        }

        public static void Info([NotNull] string message, [CallerMemberName] string memberName = "", [CallerLineNumber] int sourceLineNumber = 0)
        {
            Plugin.Log.Info(Where(memberName, sourceLineNumber) + message);
        }

        public static void Warn([NotNull] string message, [CallerMemberName] string memberName = "", [CallerLineNumber] int sourceLineNumber = 0)
        {
            Plugin.Log.Warn(Where(memberName, sourceLineNumber) + message);
        }

        public static void Debug([NotNull] string message, [CallerMemberName] string memberName = "", [CallerLineNumber] int sourceLineNumber = 0)
        {
            Plugin.Log.Debug(Where(memberName, sourceLineNumber) + message);
        }

        /// <summary>
        /// The "ru" prefix check ignores case, and a null ServLang gives the English text: "ru" or
        /// "RU" picks ru, while "en" picks en.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string lang(string ru, string en) { return ServLang != null && ServLang.StartsWith("ru", StringComparison.OrdinalIgnoreCase) ? ru : en; }

        /// <summary>
        /// Each fixed-count overload packs its arguments into an array and goes through the
        /// object[] overload.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string lang(string ru, string en, object arg0) { return lang(ru, en, new[] { arg0 }); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string lang(string ru, string en, object arg0, object arg1) { return lang(ru, en, new[] { arg0, arg1 }); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string lang(string ru, string en, object arg0, object arg1, object arg2) { return lang(ru, en, new[] { arg0, arg1, arg2 }); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string lang(string ru, string en, object arg0, object arg1, object arg2, object arg3) { return lang(ru, en, new[] { arg0, arg1, arg2, arg3 }); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string lang(string ru, string en, object arg0, object arg1, object arg2, object arg3, object arg4) { return lang(ru, en, new[] { arg0, arg1, arg2, arg3, arg4 }); }

        /// <summary>
        /// Formats the chosen template. For example, with ServLang "en", lang(ruText, "Order {0}",
        /// 5) gives "Order 5"; a placeholder index beyond the arguments makes string.Format throw.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string lang(string ru, string en, object[] args) { return string.Format(lang(ru, en), args); }

        private static string Where(string memberName, int sourceLineNumber)
        {
            return memberName + "(" + sourceLineNumber + "): ";
        }
    }
}
