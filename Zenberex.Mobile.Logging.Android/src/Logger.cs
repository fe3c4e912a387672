/*
 * Turns level-specific logging calls into entries and hands them to a shared LogManager. Each
 * public method first checks the manager's current minimum level. It then builds an entry carrying
 * the format, arguments, optional exception, tag and the manager's MillisSinceStart value, and
 * passes it to Manager.AppendMessage. Loggers keep no level or tag-mode state of their own, so
 * changing the manager's Level or UseGlobalTag affects every existing logger on its next call.
 */
using System;

namespace Zenberex.Mobile.Logging
{
	/// <summary>
	/// Concrete implementation of ILogger.
	/// </summary>
	internal class Logger : ILogger
	{
		/// <summary>
		/// This logger's own tag, kept even while the global tag is in use, so child loggers and
		/// entries can still carry it.
		/// </summary>
		private readonly String LoggerTag;
		private readonly LogManager Manager;

		/// <summary>
		/// Resolves to the manager's LogTag while UseGlobalTag is set, otherwise to this logger's
		/// own tag.
		/// </summary>
		private String Tag
		{
			get
			{
				if (Manager.UseGlobalTag) { return Manager.LogTag; }
				return this.LoggerTag;
			}
		}

		/// <summary>
		/// Uses the type's full name as the tag, so a class Net.Client gives "Net.Client". A null
		/// type throws NullReferenceException before the other constructor runs.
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
		/// Builds from LoggerTag rather than Tag, so nesting follows this logger's own name
		/// whatever the global-tag setting.
		/// </summary>
		public ILogger CreateChild(string childTag)
		{
			// Child tags nest with a dot, e.g. "App.Net" plus "Http" gives "App.Net.Http".
			return new Logger(Manager, string.Format("{0}.{1}", LoggerTag, childTag));
		}

		private bool IsLogLevelEnabled(LogLevel level)
		{
			// Levels are numbered downward by severity (Trace 64 to Fatal 2), so a larger minimum
			// lets more through; None is 0 and blocks every level.
			return Manager.Level >= level;
		}

		private LogEntry CreateLogEntry(Exception ex, string loggerTag, LogLevel level, string format, params object[] args)
		{
			// The first tag switches to Manager.LogTag when UseGlobalTag is on. loggerTag is also
			// passed unchanged as its own argument.
			return new LogEntry(
				ex, level,
				Manager.UseGlobalTag ? Manager.LogTag : loggerTag,
				loggerTag,
				Manager.MillisSinceStart,
				format, args
			);
		}

		public void Trace(string format, params object[] args)
		{
			// Checking the level before building the entry avoids formatting messages that would
			// be dropped.
			if (!this.IsLogLevelEnabled(LogLevel.Trace)) return;
			Manager.AppendMessage(CreateLogEntry(null, LoggerTag, LogLevel.Trace, format, args));
		}

		public void Debug(string format, params object[] args)
		{
			if (!this.IsLogLevelEnabled(LogLevel.Debug)) return;
			Manager.AppendMessage(CreateLogEntry(null, LoggerTag, LogLevel.Debug, format, args));
		}
		public void Info(string format, params object[] args)
		{
			if (!this.IsLogLevelEnabled(LogLevel.Info)) return;
			Manager.AppendMessage(CreateLogEntry(null, LoggerTag, LogLevel.Info, format, args));
		}

		public void Warn(string format, params object[] args)
		{
			if (!this.IsLogLevelEnabled(LogLevel.Warn)) return;
			Manager.AppendMessage(CreateLogEntry(null, LoggerTag, LogLevel.Warn, format, args));
		}

		public void Error(string format, params object[] args)
		{
			if (!this.IsLogLevelEnabled(LogLevel.Error)) return;
			Manager.AppendMessage(CreateLogEntry(null, LoggerTag, LogLevel.Error, format, args));
		}

		public void Fatal(string format, params object[] args)
		{
			if (!this.IsLogLevelEnabled(LogLevel.Fatal)) return;
			Manager.AppendMessage(CreateLogEntry(null, LoggerTag, LogLevel.Fatal, format, args));
		}

		/// <summary>
		/// Exception variants use the same level check as their plain counterparts and differ only
		/// in passing ex into the entry instead of null.
		/// </summary>
		public void TraceException(Exception ex, string format, params object[] args)
		{
			if (!this.IsLogLevelEnabled(LogLevel.Trace)) return;
			Manager.AppendMessage(CreateLogEntry(ex, LoggerTag, LogLevel.Trace, format, args));
		}

		public void DebugException(Exception ex, string format, params object[] args)
		{
			if (!this.IsLogLevelEnabled(LogLevel.Debug)) return;
			Manager.AppendMessage(CreateLogEntry(ex, LoggerTag, LogLevel.Debug, format, args));
		}
		public void InfoException(Exception ex, string format, params object[] args)
		{
			if (!this.IsLogLevelEnabled(LogLevel.Info)) return;
			Manager.AppendMessage(CreateLogEntry(ex, LoggerTag, LogLevel.Info, format, args));
		}

		public void WarnException(Exception ex, string format, params object[] args)
		{
			if (!this.IsLogLevelEnabled(LogLevel.Warn)) return;
			Manager.AppendMessage(CreateLogEntry(ex, LoggerTag, LogLevel.Warn, format, args));
		}

		public void ErrorException(Exception ex, string format, params object[] args)
		{
			if (!this.IsLogLevelEnabled(LogLevel.Error)) return;
			Manager.AppendMessage(CreateLogEntry(ex, LoggerTag, LogLevel.Error, format, args));
		}

		public void FatalException(Exception ex, string format, params object[] args)
		{
			if (!this.IsLogLevelEnabled(LogLevel.Fatal)) return;
			// ex is passed through as given, including null.
			Manager.AppendMessage(CreateLogEntry(ex, LoggerTag, LogLevel.Fatal, format, args));
		}
	}
}
