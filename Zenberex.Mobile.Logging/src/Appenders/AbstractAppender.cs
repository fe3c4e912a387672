/*
 * Base for appenders: each new instance starts with the default formatter, and subclasses supply
 * Init and Append.
 */
namespace Zenberex.Mobile.Logging.Appenders
{
    public abstract class AbstractAppender : IAppender
    {
        public IFormatter Formatter { get; set; }

        public AbstractAppender ()
        {
            Formatter = new Formatters.DefaultFormatter ();
        }

        public abstract void Init();
        public abstract void Append(LogEntry entry);
    }
}
