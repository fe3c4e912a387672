namespace Zenberex.Mobile.Logging.Appenders
{
    /// <summary>
    /// Writes each entry, formatted by its Formatter, as one line to the console.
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
            System.Console.WriteLine(Formatter.Format(entry));
        }
    }
}
