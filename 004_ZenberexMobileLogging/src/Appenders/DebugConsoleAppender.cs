namespace Zenberex.Mobile.Logging.Appenders
{
	/// <summary>
	/// Accepts every entry and writes nothing.
	/// </summary>
	public class DebugConsoleAppender : AbstractAppender
	{
		public DebugConsoleAppender()
		{
		}

		public override void Init()
		{
		}

		public override void Append(LogEntry entry)
		{
		}
	}
}
