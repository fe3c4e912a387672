using System;
using System.IO;
using System.Text;

namespace Zenberex.Mobile.Logging.Appenders
{
    public class FileAppender : AbstractAppender, IAppender, IDisposable
    {
        private StreamWriter writer;
        private readonly object writeLock = new object ();

        public FileInfo File {get; private set;}
        public bool Overwrite { get; set; }
        public long MaxSize { get; set; }
        public int BufferSize { get; set; }

        public FileAppender (FileInfo file)
        {
            File = file;
            BufferSize = 8192;
        }

        public void Dispose ()
        {
            if (writer != null) {
                writer.Close ();
                writer.Dispose ();
                writer = null;
            }
        }

        /// <summary>
        /// Rolling happens only here, once per Init, and is never checked again while writing, so
        /// the file can grow past MaxSize until the next Init.
        /// </summary>
        public override void Init ()
        {
            File.Refresh ();

            try {
                // Overwrite wins over MaxSize; only one backup ".1" is kept, so an older backup is
                // deleted before the move.
                if (Overwrite && File.Exists) {
                    File.Delete ();
                } else if (MaxSize > 0 && File.Exists && File.Length > MaxSize) {
                    var backup = new FileInfo (File.FullName + ".1");
                    if (backup.Exists) {
                        backup.Delete ();
                    }

                    System.IO.File.Move (File.FullName, backup.FullName);
                }
            } catch (Exception) {
                // Too bad, we need those files!
            }


            // The directory is created after the rollover so a missing folder never blocks opening
            // the writer.
            var dir = File.Directory;
            if (!dir.Exists) {
                dir.Create ();
            }

            // I know, probably not the best encoding to use on all platforms...
            // Each entry is flushed as it is written, so a crash loses no written line.
            writer = new StreamWriter (File.FullName, true, System.Text.Encoding.UTF8, BufferSize) { AutoFlush = true };
        }

        public override void Append (LogEntry entry)
        {

            // Entries arriving before Init or after Dispose are dropped because the writer is null
            // then.
            if (writer != null) {
                var line = Formatter.Format (entry);

                // Don't crash in weird situation
                try {
                    // Write errors are swallowed so logging never throws into the caller;
                    // formatter exceptions are not caught. One thread writes at a time.
                    lock (writeLock) {
                        writer.WriteLine (line);
                    }
                } catch(IOException) {
                }
            }
        }
    }
}
