/*
 * A logger for one tag that checks each call against the manager's current minimum level. When the
 * call is enabled, it builds a LogEntry and hands it to the manager, which passes it to every
 * registered appender. The manager is read on every call, so changes to its level, global tag or
 * appenders reach loggers that already exist. Children share the same manager and extend the tag
 * with a dot.
 */
using System;

namespace Zenberex.Mobile.Logging
{
    internal class Logger : ILogger
    {
        readonly string LoggerTag;
        readonly LogManager Manager;

        /// <summary>
        /// Uses the type's namespace-qualified name as the tag.
        /// </summary>
        public Logger(LogManager manager, Type tag) : this(manager, tag.FullName)
        {
        }

        public Logger(LogManager manager, string tag)
        {
            this.Manager = manager;
            this.LoggerTag = tag;
        }

        /// <summary>
        /// Adds childTag after a dot, so tag "Shop.Cart" with child "Sync" gives "Shop.Cart.Sync".
        /// </summary>
        public ILogger CreateChild(string childTag)
        {
            return new Logger(Manager, string.Format("{0}.{1}", LoggerTag, childTag));
        }

        /// <summary>
        /// Lower enum values are less verbose, from Fatal at 2 up to Trace at 64, so a level passes
        /// when it is at or below the manager's setting. With Level Info (16), the levels Info,
        /// Warn, Error and Fatal pass but Debug (32) and Trace do not, and Level None (0) blocks
        /// everything.
        /// </summary>
        bool IsLogLevelEnabled(LogLevel level)
        {
            return (Manager.Level >= level);
        }

        /// <summary>
        /// With UseGlobalTag on, the manager's LogTag becomes the entry tag and the logger's own
        /// tag stays as the category, so formatters print both. Otherwise tag and category are
        /// equal and the category is left out.
        /// </summary>
        LogEntry CreateLogEntry(Exception ex, string loggerTag, LogLevel level, string format, params object[] args)
        {
            return new LogEntry(ex,
                                level,
                                (Manager.UseGlobalTag) ? Manager.LogTag : loggerTag,
                                loggerTag,
                                Manager.MillisSinceStart,
                                format,
                                args);
        }

        public void Trace(string format, params object[] args)
        {
            // The check comes first so a disabled call neither formats its message nor reads the
            // clock.
            if (IsLogLevelEnabled(LogLevel.Trace))
                Manager.AppendMessage(CreateLogEntry(null, LoggerTag, LogLevel.Trace, format, args));
        }

        public void Debug(string format, params object[] args)
        {
            if (IsLogLevelEnabled(LogLevel.Debug))
                Manager.AppendMessage(CreateLogEntry(null, LoggerTag, LogLevel.Debug, format, args));

        }

        public void Info(string format, params object[] args)
        {
            if (IsLogLevelEnabled(LogLevel.Info))
                Manager.AppendMessage(CreateLogEntry(null, LoggerTag, LogLevel.Info, format, args));

        }

        public void Warn(string format, params object[] args)
        {
            if (IsLogLevelEnabled(LogLevel.Warn))
                Manager.AppendMessage(CreateLogEntry(null, LoggerTag, LogLevel.Warn, format, args));

        }

        public void Error(string format, params object[] args)
        {
            if (IsLogLevelEnabled(LogLevel.Error))
                Manager.AppendMessage(CreateLogEntry(null, LoggerTag, LogLevel.Error, format, args));

        }

        public void Fatal(string format, params object[] args)
        {
            if (IsLogLevelEnabled(LogLevel.Fatal))
                Manager.AppendMessage(CreateLogEntry(null, LoggerTag, LogLevel.Fatal, format, args));
        }

        public void TraceException(Exception ex, string format, params object[] args)
        {
            // Same flow as the plain methods, but the exception is kept on the entry so the
            // formatters can append it.
            if (IsLogLevelEnabled(LogLevel.Trace))
                Manager.AppendMessage(CreateLogEntry(ex, LoggerTag, LogLevel.Trace, format, args));
        }

        public void DebugException(Exception ex, string format, params object[] args)
        {
            if (IsLogLevelEnabled(LogLevel.Debug))
                Manager.AppendMessage(CreateLogEntry(ex, LoggerTag, LogLevel.Debug, format, args));
        }

        public void InfoException(Exception ex, string format, params object[] args)
        {
            if (IsLogLevelEnabled(LogLevel.Info))
                Manager.AppendMessage(CreateLogEntry(ex, LoggerTag, LogLevel.Info, format, args));
        }

        public void WarnException(Exception ex, string format, params object[] args)
        {
            if (IsLogLevelEnabled(LogLevel.Warn))
                Manager.AppendMessage(CreateLogEntry(ex, LoggerTag, LogLevel.Warn, format, args));
        }

        public void ErrorException(Exception ex, string format, params object[] args)
        {
            if (IsLogLevelEnabled(LogLevel.Error))
                Manager.AppendMessage(CreateLogEntry(ex, LoggerTag, LogLevel.Error, format, args));
        }

        public void FatalException(Exception ex, string format, params object[] args)
        {
            if (IsLogLevelEnabled(LogLevel.Fatal))
                Manager.AppendMessage(CreateLogEntry(ex, LoggerTag, LogLevel.Fatal, format, args));
        }
    }
}
