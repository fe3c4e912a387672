/*
 * Builds the same text as DefaultFormatter but without the leading tag, because
 * AndroidLogcatAppender passes the tag to Log separately; e.g. with Tag equal to Category: "[Info
 * ] [1234] msg".
 */
using System;

namespace Zenberex.Mobile.Logging.Formatters
{
	public class LogcatFormatter : IFormatter
	{
		public string Format(LogEntry entry)
		{
			var message = entry.Message;

			if (entry.Exception != null)
			{
				message = string.Format("{0}\nException: {1}\n{2}", message, entry.Exception.Message, entry.Exception.StackTrace);
			}
			if (entry.Tag != entry.Category)
			{
				message = string.Format("[{0}] [{3}] [{1}] {2}", entry.MillisSinceStart, entry.LevelAsString, message, entry.Category);
			}
			else
			{
				message = string.Format("[{1}] [{0}] {2}", entry.MillisSinceStart, entry.LevelAsString, message);
			}
			return message;
		}
	}
}
