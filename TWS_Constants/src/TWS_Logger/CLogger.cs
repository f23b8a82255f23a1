using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace TWS_Logger
{
    /// <summary>
    /// Application log: one text file beside the program (application base folder).
    /// Every line carries the time, the level and the thread id. Thread-safe.
    /// </summary>
    public static class CLogger
    {
        #region Fields

        private static readonly object _lock = new object();
        private static string _logFile;

        #endregion

        #region Properties

        /// <summary>
        /// Full path of the log file (TWS.log in the application base folder).
        /// </summary>
        public static string LogFile
        {
            get
            {
                if (_logFile == null)
                    _logFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TWS.log");
                return _logFile;
            }
        }

        #endregion

        #region Public methods

        public static void Debug(string message, params object[] args)
        {
            Write("DEBUG", Format(message, args));
        }

        public static void Info(string message, params object[] args)
        {
            Write("INFO", Format(message, args));
        }

        public static void Warn(string message, params object[] args)
        {
            Write("WARN", Format(message, args));
        }

        public static void Error(string message, params object[] args)
        {
            Write("ERROR", Format(message, args));
        }

        public static void Error(Exception ex)
        {
            Write("ERROR", ex == null ? "(null exception)" : ex.ToString());
        }

        public static void Error(Exception ex, string message, params object[] args)
        {
            Write("ERROR", Format(message, args) + Environment.NewLine + (ex == null ? "" : ex.ToString()));
        }

        #endregion

        #region Internal methods

        /// <summary>
        /// Formats only when arguments are given, so that a plain message may hold braces.
        /// </summary>
        internal static string Format(string message, object[] args)
        {
            if (message == null)
                return "";
            if (args == null || args.Length == 0)
                return message;
            try
            {
                return string.Format(message, args);
            }
            catch (FormatException)
            {
                return message + " " + string.Join(" ", args);
            }
        }

        internal static void Write(string level, string text)
        {
            string line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2,-5} {3}{4}",
                DateTime.Now, Thread.CurrentThread.ManagedThreadId, level, text, Environment.NewLine);
            lock (_lock)
            {
                try
                {
                    File.AppendAllText(LogFile, line);
                }
                catch (Exception)
                {
                    // the log must never stop the program
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// Trace lines: written to the diagnostics trace listeners and to the log file.
    /// </summary>
    public static class ClTrace
    {
        public static void WriteLine(string format, params object[] args)
        {
            string text = CLogger.Format(format, args);
            Trace.WriteLine(text);
            CLogger.Write("TRACE", text);
        }
    }

    /// <summary>
    /// Event lines, with the event-log entry type as their level, written to the log file.
    /// </summary>
    public static class ClTraceEvt
    {
        public static void WriteEvt(string format, EventLogEntryType type, params object[] args)
        {
            string text = CLogger.Format(format, args);
            Trace.WriteLine(text, type.ToString());
            CLogger.Write(type.ToString().ToUpperInvariant(), text);
        }
    }
}
