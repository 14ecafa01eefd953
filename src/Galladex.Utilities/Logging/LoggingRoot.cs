/*
 * Level-filtered console logging. LoggingRoot gives each instance its own threshold and protected
 * helpers, and Logger gives static code one shared threshold. Both pass messages that clear their
 * threshold to Logger.Write. Filtering compares the numeric order of LogLevel, so the order of its
 * members is the order of severity.
 */
using System;

namespace Galladex.Utilities.Logging
{
    public enum LogLevel
    {
        Verbose,
        Debug,
        Information,
        Warning,
        Error,
        Exception,
        /// <summary>
        /// No helper logs at None, so a threshold of None silences every helper.
        /// </summary>
        None
    }

    /// <summary>
    /// Base class of the classes that log: writes one line to the console for each message at or above <see cref="LogLevelThreshold"/>
    /// </summary>
    public class LoggingRoot
    {
        public LogLevel LogLevelThreshold { get; set; } = LogLevel.Information;

        public virtual void SetLoggingLevel(LogLevel level)
        {
            LogLevelThreshold = level;
        }

        protected void LogVerbose(string message) => Log(LogLevel.Verbose, message);
        protected void LogDebug(string message) => Log(LogLevel.Debug, message);
        protected void LogInformation(string message) => Log(LogLevel.Information, message);
        protected void LogWarning(string message) => Log(LogLevel.Warning, message);
        protected void LogError(string message) => Log(LogLevel.Error, message);
        protected void LogException(string message) => Log(LogLevel.Exception, message);

        private void Log(LogLevel level, string message)
        {
            // With a threshold of Warning, Warning, Error and Exception are written and Verbose,
            // Debug and Information are dropped.
            if (level >= LogLevelThreshold)
                Logger.Write(level, message);
        }
    }

    /// <summary>
    /// Logging for static code
    /// </summary>
    public static class Logger
    {
        /// <summary>
        /// Separate from every instance's threshold; changing one does not change the other.
        /// </summary>
        public static LogLevel LogLevelThreshold { get; set; } = LogLevel.Information;

        public static void LogWarning(string message) => Log(LogLevel.Warning, message);
        public static void LogException(string message) => Log(LogLevel.Exception, message);

        private static void Log(LogLevel level, string message)
        {
            if (level >= LogLevelThreshold)
                Write(level, message);
        }

        /// <summary>
        /// Writes without checking any threshold, so callers filter first; each line starts with
        /// local time as HH:mm:ss.fff and the level name.
        /// </summary>
        internal static void Write(LogLevel level, string message)
        {
            Console.WriteLine($"{DateTime.Now:HH:mm:ss.fff} [{level}] {message}");
        }
    }
}
