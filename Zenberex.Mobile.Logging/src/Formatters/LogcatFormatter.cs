/*
 * Formats an entry like the default formatter, with the message, any exception details, the
 * elapsed milliseconds, the level and a differing category, but it never writes the tag.
 */
using System;

namespace Zenberex.Mobile.Logging.Formatters
{
    public class LogcatFormatter : IFormatter
    {
        public string Format(LogEntry entry)
        {
            var output = entry.Message;
            if (entry.Exception != null) {
                output = string.Format ("{0}\nException: {1}\n{2}", output, entry.Exception.Message, entry.Exception.StackTrace);
            }

            if(entry.Tag != entry.Category) {
                output = string.Format ("[{0}] [{3}] [{1}] {2}", entry.MillisSinceStart, entry.LevelAsString, output, entry.Category);
            }else{
                // With tag equal to category the level precedes the milliseconds, e.g. "[Info ]
                // [1500] hi".
                output = string.Format ("[{1}] [{0}] {2}", entry.MillisSinceStart, entry.LevelAsString, output);
            }


            return output;
        }
    }
}
