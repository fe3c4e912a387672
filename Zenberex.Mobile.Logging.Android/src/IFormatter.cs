/*
 * Turns one LogEntry into the text an appender writes.
 */
namespace Zenberex.Mobile.Logging
{
	public interface IFormatter
	{
		string Format(LogEntry entry);
	}
}
