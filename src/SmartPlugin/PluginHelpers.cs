using System;
using System.Diagnostics;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Windows;
using JetBrains.Annotations;
using Microsoft.Win32;
using Resto.Front.Api;
using Environment = System.Environment;
using Version = System.Version;

namespace SmartPlugin
{
    /// <summary>
    /// Both methods here have empty bodies, so calling them has no effect.
    /// </summary>
    public static class Common
    {
        public static void CheckForUpdate()
        {
        }

        public static void RunAsAdmin(string plu)
        {
        }
    }

    /// <summary>
    /// Every overload here has an empty body, so nothing is written and each lang call returns
    /// null.
    /// </summary>
    public static class Log
    {
        /// <summary>
        /// Nothing shown reads or writes this field, so setting it does not affect lang.
        /// </summary>
        public static string ServLang;

        /// <summary>
        /// Leave memberName and sourceLineNumber unset. The compiler fills them at the call site,
        /// and a value passed explicitly replaces the real caller.
        /// </summary>
        public static void Error([NotNull] string message, [NotNull] Exception exception, [CallerMemberName] string memberName = "", [CallerLineNumber] int sourceLineNumber = 0)
        {
        }

        public static void Error([NotNull] Exception exception, [CallerMemberName] string memberName = "", [CallerLineNumber] int sourceLineNumber = 0)
        {
        }

        /// <summary>
        /// A single-string call binds here and not to the Exception overload, because a string is
        /// not an Exception.
        /// </summary>
        public static void Error(
            [NotNull] string message,
            [CallerMemberName] string memberName = "",
            [CallerLineNumber] int sourceLineNumber = 0)
        {
        }

        public static void Info([NotNull] string message, [CallerMemberName] string memberName = "", [CallerLineNumber] int sourceLineNumber = 0)
        {
        }

        public static void Warn([NotNull] string message, [CallerMemberName] string memberName = "", [CallerLineNumber] int sourceLineNumber = 0)
        {
        }

        public static void Debug([NotNull] string message, [CallerMemberName] string memberName = "", [CallerLineNumber] int sourceLineNumber = 0)
        {
        }

        /// <summary>
        /// NoInlining keeps this method as its own frame on the call stack.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string lang(string ru, string en) { return default; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string lang(string ru, string en, object arg0) { return default; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string lang(string ru, string en, object arg0, object arg1) { return default; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string lang(string ru, string en, object arg0, object arg1, object arg2) { return default; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string lang(string ru, string en, object arg0, object arg1, object arg2, object arg3) { return default; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string lang(string ru, string en, object arg0, object arg1, object arg2, object arg3, object arg4) { return default; }

        /// <summary>
        /// An explicit array bypasses the fixed-arity overloads. Callers with more than five
        /// arguments must use this form.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string lang(string ru, string en, object[] args) { return default; }
    }
}
