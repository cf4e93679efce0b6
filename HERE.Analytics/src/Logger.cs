/*
 * A static hub that forwards each message, its level and an optional argument dictionary to
 * whatever delegates are subscribed to Handlers. With no subscribers, messages are dropped, and no
 * filtering by level happens here.
 */
using System;
using HERE.Analytics.Model;

namespace HERE.Analytics
{
    public class Logger
    {
        public enum Level
        {
            /// <summary>
            /// Numeric values rise with severity, so handlers can filter with comparisons such as
            /// level &gt;= WARN.
            /// </summary>
            DEBUG = 0,
            INFO = 1,
            WARN = 2,
            ERROR = 3
        };

        public delegate void LogHandler(Level level, String message, SerializeableDictionary args);

        public static event LogHandler Handlers;

        private static void _Log(Level level, String message, SerializeableDictionary args)
        {
            // The single-argument overloads pass null args, so handlers must accept a null
            // dictionary.
            if (Handlers != null)
                Handlers(level, message, args);
        }

        internal static void Debug(String message)
        {
            _Log(Level.DEBUG, message, null);
        }

        internal static void Debug(String message, SerializeableDictionary args)
        {
            _Log(Level.DEBUG, message, args);
        }

        internal static void Info(String message)
        {
            _Log(Level.INFO, message, null);
        }

        internal static void Info(String message, SerializeableDictionary args)
        {
            _Log(Level.INFO, message, args);
        }

        internal static void Warn(String message)
        {
            _Log(Level.WARN, message, null);
        }

        internal static void Warn(String message, SerializeableDictionary args)
        {
            _Log(Level.WARN, message, args);
        }

        internal static void Error(String message)
        {
            _Log(Level.ERROR, message, null);
        }

        internal static void Error(String message, SerializeableDictionary args)
        {
            _Log(Level.ERROR, message, args);
        }
    }

}
