/*
 * Turns an entry into text: the message plus any exception message and stack trace, then elapsed
 * milliseconds, level and category, all prefixed with the tag.
 */
namespace Zenberex.Mobile.Logging.Formatters
{
	class DefaultFormatter : IFormatter
	{
		public string Format(LogEntry entry)
		{
			var message = entry.Message;

			if (entry.Exception != null)
			{
				message = string.Format("{0}\nException: {1}\n{2}", message, entry.Exception.Message, entry.Exception.StackTrace);
			}
			// An empty tag becomes the category, so it is shown only for explicit tags, e.g.
			// "[Net] [1234] [Foo.Bar] [Info ] msg".
			if (entry.Tag != entry.Category)
			{
				message = string.Format("[{0}] [{3}] [{1}] {2}", entry.MillisSinceStart, entry.LevelAsString, message, entry.Category);
			}
			else
			{
				message = string.Format("[{1}] [{0}] {2}", entry.MillisSinceStart, entry.LevelAsString, message);
			}
			// tag
			message = string.Format("[{0}] {1}", entry.Tag, message);
			return message;
		}
	}
}
