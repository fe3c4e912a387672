/*
 * LogManager calls Init when an appender is added, then Append for each entry.
 */
namespace Zenberex.Mobile.Logging
{
	public interface IAppender
	{
		void Init();
		void Append(LogEntry entry);
	}
}
