/*
 * Holds the data from one log call, and nothing outside it can change the data. The message is
 * formatted once in the constructor, and an empty tag falls back to the category.
 */
using System;

namespace Zenberex.Mobile.Logging
{
	public class LogEntry
	{
		public Exception Exception{ get; private set; }
		public LogLevel Level { get; private set; }
        public string LevelAsString { get { return LogLevelToString(Level); } }
        public string Message { get; private set; }
        public string Tag{ get; private set; }
        public string Category{ get; private set; }
        public long MillisSinceStart{ get; private set; }

        public LogEntry (Exception ex, LogLevel level, string tag, string category, long millisSinceStart, string format, object[] args)
		{
        // With no arguments the format string is used as it is, so braces in a plain message are
        // never parsed.
        Message = args.Length > 0 ? String.Format(format, args) : format;

			Exception = ex;
			Level = level;
            Tag = tag;

            if (String.IsNullOrEmpty(tag)) {
                Tag = category;
            }

            Category = category;
            MillisSinceStart = millisSinceStart;
        }

		/// <summary>
		/// Every name is padded to five characters so columns line up in the output, and a value
		/// not listed yields an empty string.
		/// </summary>
		static string LogLevelToString (LogLevel level)
		{
			switch (level) {
			case LogLevel.None:
				return "None ";
			case LogLevel.Trace:
				return "Trace";
			case LogLevel.Debug:
				return "Debug";
			case LogLevel.Info:
				return "Info ";
			case LogLevel.Warn:
				return "Warn ";
			case LogLevel.Error:
				return "Error";
			case LogLevel.Fatal:
				return "Fatal";
			default:
				return string.Empty;
			}
		}
	}
}
