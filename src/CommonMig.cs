/*
 * Holds process-wide shared state and small helpers. Socket code fills ListSocket,
 * ListConnectSocket and ListLog, and the main window's timer copies and clears ListLog under the
 * same lock. Server strings are split at their first colon into host and port.
 */
using System;
using System.Collections.Generic;

namespace SelneLin
{
    public static class CommonMig
    {
        // подключенные сокеты
        public static List<ConnectSocket> ListSocket = new List<ConnectSocket>();
        // соединения с торговым сервером
        public static List<ConnectionInfo> ListConnectSocket = new List<ConnectionInfo>();
        // новые строки лога, забирает главное окно
        public static List<string> ListLog = new List<string>();

        public static void AddLogString(string txt)
        {
            lock (ListLog)
            {
                // Each line gets a local-time stamp with milliseconds. The lock is the same one
                // the window timer takes before it copies and clears the list.
                ListLog.Add(DateTime.Now.ToString("yyyy.MM.dd HH:mm:ss.fff ") + txt);
            }
        }

        // адрес сервера "host:port"
        public static string GetIPServer(string server)
        {
            int pos = server.IndexOf(':');
            return pos < 0 ? server : server.Substring(0, pos);
        }

        // порт сервера, без порта - 443
        public static int GetPortServer(string server)
        {
            int pos = server.IndexOf(':');
            // The text after the colon goes to Convert.ToInt32, so an empty or non-numeric port
            // throws FormatException. For example, "host:444" gives 444 and "host" gives 443.
            return pos < 0 ? 443 : Convert.ToInt32(server.Substring(pos + 1));
        }

        public static long ConvertToUnixTimestamp(DateTime date)
        {
            // Gives whole seconds since 1970-01-01, with the fractional part truncated. The date's
            // Kind is not considered.
            return (long)(date - new DateTime(1970, 1, 1)).TotalSeconds;
        }
    }
}
