/*
 * Holds one log call; every value is set in the constructor and read by formatters and appenders.
 */
using System;

namespace Zenberex.Mobile.Logging
{
	public class LogEntry
	{
		public Exception Exception { get; private set; }
		public LogLevel Level { get; private set; }
		public string LevelAsString { get { return LogLevelToString(Level); } }
		public string Message { get; private set; }
		public string Tag { get; private set; }
		public string Category { get; private set; }
		public long MillisSinceStart { get; private set; }

		public LogEntry(Exception ex, LogLevel level, string tag, string category, long millisSinceStart, string format, object[] args)
		{
			// With no args the format is used verbatim, so braces in a plain message are not
			// parsed.
			Message = args.Length == 0 ? format : string.Format(format, args);
			Exception = ex;
			Level = level;
			Tag = tag;
			// An empty tag falls back to the category, making Tag equal Category, which formatters
			// use to omit the category.
			if (string.IsNullOrEmpty(tag)) { Tag = category; }
			Category = category;
			MillisSinceStart = millisSinceStart;
		}

		/// <summary>
		/// Names are padded to five characters, e.g. "Info ", so columns line up; unknown values
		/// give "".
		/// </summary>
		private static string LogLevelToString(LogLevel level)
		{
			switch (level)
			{
				case LogLevel.None: return "None ";
				case LogLevel.Trace: return "Trace";
				case LogLevel.Debug: return "Debug";
				case LogLevel.Info: return "Info ";
				case LogLevel.Warn: return "Warn ";
				case LogLevel.Error: return "Error";
				case LogLevel.Fatal: return "Fatal";
				default: return "";
			}
		}
	}
}
