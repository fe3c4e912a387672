namespace Zenberex.Mobile.Logging.Appenders
{
    /// <summary>
    /// Init and Append are empty, so entries given to this appender produce no output.
    /// </summary>
    public class DebugConsoleAppender : AbstractAppender, IAppender
    {
        public DebugConsoleAppender ()
        {
        }

        public override void Init ()
        {
			}

        public override void Append(LogEntry entry)
        {           
        }
    }
}
