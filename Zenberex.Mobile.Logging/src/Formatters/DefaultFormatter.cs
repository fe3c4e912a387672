/*
 * Builds the text for one entry: the message, then the exception message and stack trace if any.
 * Before that come the elapsed milliseconds and the level, plus the category when it differs from
 * the tag, and the tag goes in front of everything.
 */
using System;

namespace Zenberex.Mobile.Logging.Formatters
{
    internal class DefaultFormatter : IFormatter
    {
        public string Format(LogEntry entry)
        {
            var output = entry.Message;
            if (entry.Exception != null) {
                output = string.Format ("{0}\nException: {1}\n{2}", output, entry.Exception.Message, entry.Exception.StackTrace);
            }

            // When the tag and category match, the level comes before the milliseconds, giving for
            // example "[Net] [Info ] [1500] hi".
            if(entry.Tag != entry.Category) {
                output = string.Format ("[{0}] [{3}] [{1}] {2}", entry.MillisSinceStart, entry.LevelAsString, output, entry.Category);
            }else{
                output = string.Format ("[{1}] [{0}] {2}", entry.MillisSinceStart, entry.LevelAsString, output);
            }

            output = string.Format ("[{0}] {1}", entry.Tag, output);
    
            return output;
        }
    }
}
