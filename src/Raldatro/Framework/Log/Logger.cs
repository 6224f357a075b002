/*
 * Writes each log entry as one line to standard error: a UTC timestamp, the level, the message
 * and, when given, the exception's full text. Every level goes through Write, and none is
 * filtered.
 */
using System;

namespace Raldatro.Framework.Log
{
    /// <summary>
    /// 日志：每条一行写到标准错误
    /// </summary>
    public static class Logger
    {
        public static void Fatal(string msg, Exception ex) { Write("FATAL", msg, ex); }

        public static void Error(string msg, Exception ex) { Write("ERROR", msg, ex); }

        public static void Info(string msg, Exception ex) { Write("INFO", msg, ex); }

        public static void Debug(string msg, Exception ex) { Write("DEBUG", msg, ex); }

        /// <summary>
        /// string.Format throws on a malformed format or too few args, so a bad call fails in the
        /// caller instead of logging.
        /// </summary>
        public static void DebugFormat(string format, params object[] args) { Write("DEBUG", string.Format(format, args), null); }

        public static void ErrorFormat(string format, params object[] args) { Write("ERROR", string.Format(format, args), null); }

        private static void Write(string level, string msg, Exception ex)
        {
            Console.Error.WriteLine("{0:yyyy-MM-dd HH:mm:ss} {1} {2}{3}", DateTime.UtcNow, level, msg, ex == null ? "" : " " + ex);
        }
    }
}
