/*
 * Stores each cache entry as one file, named from its key with invalid file-name characters
 * replaced by "-" and ".tmp" appended. Every file begins with 8 bytes of expiry time as UTC ticks
 * from BitConverter, followed by the payload. Writes, removals, copies and vacuum deletions run
 * inside PerformWithWriteLock and reads inside PerformWithReadLock. Subfolders are child DiskCache
 * instances that get this cache as parent. Async members run the synchronous ones on the thread
 * pool, and Vacuum runs on a long-running task.
 */
using System.Text.RegularExpressions;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Zenberex.Mobile.Cache.Storage
{
	public class DiskCache : Cache
	{
		private const string FileNameExtension = ".tmp";

		/// <summary>
		/// Each forbidden character is regex-escaped, so any metacharacter among them stays literal
		/// inside the brackets.
		/// </summary>
		static readonly string fileNameCleanerExpression = 
			string.Concat ("[", string.Join (string.Empty, Array.ConvertAll (Path.GetInvalidFileNameChars (), x => Regex.Escape (x.ToString ()))), "]");

		static readonly Regex fileNameCleaner = new Regex (fileNameCleanerExpression, RegexOptions.Compiled);

		/// <summary>
		/// folder.Exists reflects the state when the DirectoryInfo was created or last refreshed.
		/// </summary>
		public DiskCache (DirectoryInfo folder)
			: base (folder)
		{
			if (!folder.Exists)
				System.IO.Directory.CreateDirectory (cachePath);
		}

		public DiskCache (ICache parent, DirectoryInfo folder)
			: base (parent, folder)
		{
			if (!folder.Exists)
				System.IO.Directory.CreateDirectory (cachePath);
		}

		/// <summary>
		/// For "images" this returns Locations.CacheFolder plus "images", creating that directory
		/// first if it is absent.
		/// </summary>
		public static string GetDefaultCacheFolderPath (string folderName)
		{
			string folderPath = Locations.CacheFolder;
			folderPath = Path.Combine (folderPath, folderName);
			if (!Directory.Exists (folderPath))
				Directory.CreateDirectory (folderPath);

			return folderPath;
		}

		/// <summary>
		/// The name is combined with cachePath unsanitized; the child constructor creates the
		/// directory when it is missing.
		/// </summary>
		public override ICache GetSubFolder (string name)
		{
			var subFolder = Path.Combine (cachePath, name);
			var subCache = new DiskCache (this, new DirectoryInfo (subFolder));

			return subCache;
		}

		protected override void RemoveAllImpl ()
		{
			DirectoryInfo folder = new DirectoryInfo (cachePath);
			DeleteRecursively (folder);
		}

		/// <summary>
		/// Only files ending in ".tmp" are deleted and directories are kept, so other files
		/// survive. A failure on one file is swallowed so the rest still go. The Delete option is
		/// rechecked at every level.
		/// </summary>
		void DeleteRecursively (DirectoryInfo dir)
		{
			if (!HasOption (CacheOptions.Delete))
				return;

			foreach (FileInfo file in dir.GetFiles ()) {
				try {
					if (file.Name.EndsWith (FileNameExtension))
						file.Delete ();
				} catch (Exception) {
				}
			}

			foreach (DirectoryInfo subDir in dir.GetDirectories ()) {
				DeleteRecursively (subDir);
			}
		}

		/// <summary>
		/// Lists only this folder's top level, whatever the extension. The predicate runs lazily as
		/// the result is enumerated.
		/// </summary>
		public override System.Collections.Generic.IEnumerable<FileInfo> ListAllFiles (Predicate<FileInfo> predicate)
		{
			return new System.IO.DirectoryInfo (cachePath).GetFiles ().Where (t => predicate (t));
		}

		public override string GetPathForKey (string key)
		{
			return Path.Combine (cachePath, SanitizeFilename (key));
		}

		protected string SanitizeFilename (string name)
		{
			return SanitizeFolderName (name) + FileNameExtension;
		}

		/// <summary>
		/// Each forbidden character becomes one "-", so keys that differ only in such characters
		/// share a file. A null name yields just ".tmp".
		/// </summary>
		protected virtual string SanitizeFolderName (string name)
		{
			return fileNameCleaner.Replace (name ?? string.Empty, "-");
		}

		/// <summary>
		/// The returned task completes when the whole walk has finished.
		/// </summary>
		public override Task Vacuum (bool recursive = false)
		{
			return Task.Factory.StartNew (delegate {
				// Using this method here to get maximum performance, returning directly as a Task, not as async pattern
				// to avoid an additional Task being used and performance degradation
				Vacuum (new DirectoryInfo (cachePath), recursive);
			}, TaskCreationOptions.LongRunning);
		}

		protected override void RemoveImpl (string key)
		{
			var filepath = GetPathForKey (key);
			PerformWithWriteLock (() => {
				if (File.Exists (filepath))
					File.Delete (filepath);
			});
		}

		/// <summary>
		/// Expiry is computed before taking the lock, so waiting does not extend it: one hour at
		/// 12:00 UTC stores the ticks for 13:00. A span reaching past DateTime.MaxValue makes Add
		/// throw before anything is written. FileMode.Create truncates any earlier entry.
		/// </summary>
		protected override void StoreImpl (string key, byte[] value, TimeSpan expiresIn)
		{
			long expireDate = DateTime.UtcNow.Add (expiresIn).Ticks;

			PerformWithWriteLock (() => {
				var filepath = GetPathForKey (key);
				using (var stream = File.Open (filepath, FileMode.Create, FileAccess.Write, FileShare.Read)) {
					var buffer = BitConverter.GetBytes (expireDate);
					stream.Write (buffer, 0, buffer.Length);
					stream.Write (value, 0, value.Length);
				}
			});
		}

		public Task StoreAsync (string key, Action<Stream> writer, TimeSpan expiresIn)
		{
			return Task.Run (() => {
				Store (key, writer, expiresIn);
			});
		}

		/// <summary>
		/// The writer gets the stream positioned after the 8-byte header, so everything it writes
		/// becomes the payload.
		/// </summary>
		protected override void StoreImpl (string key, Action<Stream> writer, TimeSpan expiresIn)
		{
			long expireDate = DateTime.UtcNow.Add (expiresIn).Ticks;

			PerformWithWriteLock (() => {
				var filepath = GetPathForKey (key);
				var buffer = BitConverter.GetBytes (expireDate);


				using (var stream = File.Open (filepath, FileMode.Create, FileAccess.Write, FileShare.Read)) {
					stream.Write (buffer, 0, buffer.Length);
					writer (stream);
					stream.Close ();
				}
			});
		}

		public Task CopyAsync (string sourceKey, string destKey)
		{
			return Task.Run (() => {
				Copy (sourceKey, destKey);
			});
		}

		/// <summary>
		/// The destination is deleted first because File.Copy without overwrite throws on an
		/// existing file. A missing source still leaves the destination removed. The copy includes
		/// the header, so it keeps the source's expiry.
		/// </summary>
		protected override void CopyImpl (string sourceKey, string destKey)
		{
			PerformWithWriteLock (delegate {
				var filepath = GetPathForKey (sourceKey);
				var destpath = GetPathForKey (destKey);

				if (File.Exists (destpath))
					File.Delete (destpath);

				if (File.Exists (filepath))
					File.Copy (filepath, destpath);
			});
		}

		/// <summary>
		/// Loops because Stream.Read may return fewer bytes than asked. It returns less than
		/// data.Length only when the stream ends early.
		/// </summary>
		int ReadFully (Stream s, byte[] data)
		{
			int lastread;
			int total = data.Length;
			int offset = 0;
			while (offset < total && (lastread = s.Read (data, offset, (total - offset))) > 0)
				offset += lastread;
			return offset;
		}

		public Task<byte[]> ReadAsync (string key)
		{
			return Task.Run (() => {
				return Read (key);
			});
		}

		/// <summary>
		/// The stream is disposed when the callback returns, so the reader must consume it
		/// synchronously.
		/// </summary>
		protected override void ReadImpl (string key, Action<Stream, int> reader)
		{
			var filepath = GetPathForKey (key);

			PerformWithReadLock (() => {
				FileInfo fileItem = new FileInfo (filepath);
				if (fileItem.Exists) {
					long filelen = fileItem.Length;
					// An 8-byte file, a header with an empty payload, counts as a miss.
					if (filelen < 9) {
						reader (null, 0);
						return;
					}

					using (var stream = File.Open (filepath, FileMode.Open, FileAccess.Read, FileShare.Read)) {
						var buffer = new byte[8];
						var read = ReadFully (stream, buffer);
						if (read < buffer.Length) {
							reader (null, 0);
							return;
						}

						// With NeverExpires set, the header is still read but ignored.
						if (!HasOption (CacheOptions.NeverExpires)) {
							var expireDate = new DateTime (BitConverter.ToInt64 (buffer, 0), DateTimeKind.Utc);
							if (expireDate < DateTime.UtcNow) {
								reader (null, 0);
								return;
							}
						}

						// A 108-byte file gives 100. The cast overflows for payloads above
						// int.MaxValue.
						var payloadLength = (int)(filelen - buffer.Length);
						// The stream is positioned at the first payload byte.
						reader (stream, payloadLength);
					}
				} else {
					reader (null, 0);
				}
			});
		}

		/// <summary>
		/// Any unreadable or short entry file counts as expired, so Vacuum deletes it.
		/// </summary>
		bool IsFileExpired_Internal (FileInfo file)
		{
			try {
				// Unlike ReadImpl, this ignores NeverExpires; Vacuum returns early when that
				// option is set.
				using (var stream = File.Open (file.FullName, FileMode.Open, FileAccess.Read, FileShare.Read)) {
					var buffer = new byte[8];
					var read = ReadFully (stream, buffer);
					stream.Close ();

					if (read < buffer.Length) {
						return true;
					}

					var expireDate = new DateTime (BitConverter.ToInt64 (buffer, 0), DateTimeKind.Utc);
					return expireDate < DateTime.UtcNow;
				}
			} catch (Exception) {
				return true;
			}
		}

		/// <summary>
		/// Walks folders depth-first with an explicit stack instead of recursion; the root folder
		/// is always processed first.
		/// </summary>
		void Vacuum (DirectoryInfo directory, bool recursive)
		{
			if (IsDisabled || HasOption (CacheOptions.NeverExpires) || !HasOption (CacheOptions.AllowVacuum))
				return;

			var directories = new System.Collections.Generic.Stack<DirectoryInfo> ();
			do {
				// Remove Expired files (Write Lock)
				try {
					// Deletes any expired file in the folder that ends in FileNameExtension. A failure
					// aborts the rest of this folder but not the walk.
					PerformWithWriteLock (delegate {
						// ToList finishes every expiry check before any file is deleted.
						var filesToDelete = directory.GetFiles ().Where (f => f.Name.EndsWith (FileNameExtension) && IsFileExpired_Internal (f)).ToList ();
						foreach (var file in filesToDelete) {
							file.Delete ();
						}
					});
				} catch (Exception) { }



				// Get SubDirectories if we will need it on next iteration
				if (recursive)
					PerformWithReadLock (delegate {
						// Children are pushed under a read lock, and each folder's own files are
						// vacuumed before its children.
						foreach (var subdirectory in directory.GetDirectories()) {
							directories.Push (subdirectory);
						}
					});
			} while (directories.Count > 0 && (directory = directories.Pop ()) != null);
		}
	}
}
