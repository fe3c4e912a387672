/*
 * Base for appenders: subclasses supply Init and Append, and each instance starts with a
 * DefaultFormatter that callers may replace.
 */
using Zenberex.Mobile.Logging.Formatters;

namespace Zenberex.Mobile.Logging.Appenders
{
	public abstract class AbstractAppender : IAppender
	{
		public abstract void Init();
		public abstract void Append(LogEntry entry);

		public IFormatter Formatter { get; set; }

		public AbstractAppender()
		{
			Formatter = new DefaultFormatter();
		}
	}
}
