using System;
using System.Diagnostics;
using System.Threading.Tasks;

namespace VisuPress.Logging
{
    /// <summary>
    /// Writes log messages with their level through <see cref="Trace"/>.
    /// </summary>
    public static class Logger
    {
        #region Methods

        /// <summary>
        /// Logs an error message with its exception.
        /// </summary>
        public static void LogException(string message, Exception exception)
        {
            Write("EXCEPTION", $"{message} {exception}");
        }

        /// <summary>
        /// Logs an error message with its exception.
        /// </summary>
        public static Task LogExceptionAsync(string message, Exception exception)
        {
            LogException(message, exception);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Logs an error message.
        /// </summary>
        public static void LogError(string message)
        {
            Write("ERROR", message);
        }

        /// <summary>
        /// Logs an error message.
        /// </summary>
        public static Task LogErrorAsync(string message)
        {
            LogError(message);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Logs a debug message.
        /// </summary>
        public static Task LogDebugAsync(string message)
        {
            Write("DEBUG", message);
            return Task.CompletedTask;
        }

        private static void Write(string level, string message)
        {
            Trace.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{level}] {message}");
        }

        #endregion Methods
    }
}
