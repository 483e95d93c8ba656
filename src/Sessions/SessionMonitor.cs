/*
 * Keeps a process-wide static list of session entries, each pairing a string key and an
 * IDisposable session with a type string and a timeout time; a default session type and a timer
 * are also held statically.
 */
using System;
using System.Collections.Generic;
using System.Timers;

namespace Sessions
{
    internal class SessionMonitor
    {
        public static List<SessionEntry> SessionEntries = new List<SessionEntry>();
        public static string DefaultSessionType;
        public static Timer ExpiryTimer;

        /// <summary>
        /// Has the signature of a System.Timers.Timer Elapsed handler, so it can be attached to
        /// ExpiryTimer.
        /// </summary>
        public static void OnExpiryTick(object sender, ElapsedEventArgs e)
        {
        }

        public static void RefreshSessions()
        {
        }

        public class SessionEntry
        {
            private string key;
            private IDisposable session;

            public string GetKey()
            {
                return key;
            }

            public void SetKey(string value)
            {
                key = value;
            }

            public IDisposable GetSession()
            {
                return session;
            }

            public void SetSession(IDisposable value)
            {
                session = value;
            }

            public string Type { get; set; }

            public DateTime TimeOut { get; set; }
        }
    }
}
