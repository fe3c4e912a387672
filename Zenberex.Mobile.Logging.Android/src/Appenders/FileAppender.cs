using System;
using System.IO;
using System.Text;
using Zenberex.Mobile.Logging.Formatters;

namespace Zenberex.Mobile.Logging.Appenders
{
	public class FileAppender : AbstractAppender, IDisposable
	{
		public FileInfo File { get; private set; }
		public FileAppender(FileInfo file)
		{
			File = file;
			// Default write buffer of 8192 characters; set before Init to change it.
			BufferSize = 8192;
		}

		public void Dispose()
		{
			if (writer != null)
			{
				writer.Close();
				writer.Dispose();
				writer = null;
			}
		}

		public bool Overwrite { get; set; }
		public long MaxSize { get; set; }
		public int BufferSize { get; set; }

		private StreamWriter writer = null;
		private readonly object writeLock = new object();

		public override void Init()
		{
			File.Refresh();
			try
			{
				// Overwrite takes precedence; size rotation is only checked when not overwriting.
				if (Overwrite && File.Exists)
				{
					File.Delete();
				}
				else if (MaxSize > 0 && File.Exists && File.Length > MaxSize)
				{
					// Rotation keeps a single backup, e.g. "app.log" moves to "app.log.1",
					// replacing any older one.
					var itemOld = new FileInfo(File.FullName + ".1");
					if (itemOld.Exists)
					{
						itemOld.Delete();
					}
					System.IO.File.Move(File.FullName, itemOld.FullName);
				}
			}
			catch (Exception)
			{
			}

			var folder = File.Directory;
			if (!folder.Exists) folder.Create();

			// Opened in append mode, so without Overwrite or rotation the file keeps growing
			// across runs. Each entry is flushed as it is written, so a crash loses no written line.
			writer = new StreamWriter(File.FullName, true, Encoding.UTF8, BufferSize) { AutoFlush = true };
		}

		public override void Append(LogEntry entry)
		{
			// Entries are dropped until Init has opened the writer or after Dispose.
			if (writer == null) return;
			var text = this.Formatter.Format(entry);
			try
			{
				// One thread writes at a time.
				lock (writeLock)
				{
					writer.WriteLine(text);
				}
			}
			catch (IOException)
			{
			}
		}
	}
}
