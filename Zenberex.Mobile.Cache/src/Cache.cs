using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Zenberex.Mobile.Cache.Serializers;

namespace Zenberex.Mobile.Cache
{
	/// <summary>
	/// Flags combine bitwise; composite values such as ReadWrite are unions of the single bits.
	/// </summary>
	[Flags]
	public enum CacheOptions
	{
		/// <summary>
		/// No option.
		/// </summary>
		None							= 0,

		/// <summary>
		/// Expiry date is ignored. Data is always read regardless of expiration.
		/// If you want to recreate an item after reading you have to use value.Force()
		/// </summary>
		NeverExpires					= 1,

		/// <summary>
		/// Read operations are enabled.
		/// </summary>
		Read							= 2,

		/// <summary>
		/// Write operations are enabled.
		/// </summary>
		Write							= 4,

		/// <summary>
		/// Delete operations are enabled.
		/// </summary>
		Delete							= 8,

		/// <summary>
		/// Vacuum operation is enabled.
		/// </summary>
		AllowVacuum						= 16,

		/// <summary>
		/// Read and write operations are enabled.
		/// </summary>
		ReadWrite						= Read | Write,

		/// <summary>
		/// Read, write and delete operations are enabled.
		/// </summary>
		ReadWriteDelete					= ReadWrite | Delete,

		/// <summary>
		/// Read, write, delete and vacuum operations are enabled.
		/// </summary>
		ReadWriteDeleteVacuum			= ReadWriteDelete | AllowVacuum,

		/// <summary>
		/// Default configuration (read, write, delete and vacuum).
		/// </summary>
		Defaults						= ReadWriteDeleteVacuum
	}

	public interface ICache : ICacheAsync, ICacheSync
	{
		/// <summary>
		/// Returns a cache whose keys are scoped under the given folder name.
		/// </summary>
		ICache GetSubFolder(string name);

		CacheOptions Options { get; }
		/// <summary>
		/// Turns the given flag bits on or off in Options.
		/// </summary>
		void SetOption(CacheOptions option, bool enable);
		/// <summary>
		/// Asks whether the given option is enabled in Options.
		/// </summary>
		bool HasOption(CacheOptions option);

		/// <summary>
		/// Indicates whether the cache is disabled; it can be both read and set.
		/// </summary>
		bool IsDisabled { get; set; }

		/// <summary>
		/// Gives the storage location an implementation uses for a key.
		/// </summary>
		string GetPathForKey(string key);

		/// <summary>
		/// Turns objects into bytes and back for the ReadObject and StoreObject calls.
		/// </summary>
		ICacheSerializer Serializer { get; set; } 
	}

	/// <summary>
	/// Async methods that should be implemented when needed.
	/// </summary>
	public interface ICacheAsync
	{
		Task Vacuum(bool recursive = false);

		Task RemoveAsync(string key);
		Task StoreAsync(string key, byte[] value, TimeSpan expiresIn);
		Task StoreAsync(string key, Action<Stream> writer, TimeSpan expiresIn);
		Task<byte[]> ReadAsync(string key);
		/// <summary>
		/// The generator supplies the bytes to store for the key, kept for expiresIn.
		/// </summary>
		Task<byte[]> ReadAndUpdateAsync(string key, Func<byte[]> generator, TimeSpan expiresIn);

        Task<T> ReadObjectAsync<T>(string key) where T : class;
        Task StoreObjectAsync<T>(string key, T value, TimeSpan expiresIn) where T : class;
	}

	public interface ICacheSync
	{

        /// <summary>
        /// Removes every entry the implementation holds.
        /// </summary>
        void RemoveAll();

        /// <summary>
        ///  Returns all available cache files matching the supplied predicate.
        /// </summary>
        /// <param name="predicate">Matching function.</param>
        IEnumerable<FileInfo> ListAllFiles(Predicate<FileInfo> predicate);

        void Remove(string key);
        void Store(string key, byte[] value, TimeSpan expiresIn);
        void Store(string key, Action<Stream> writer, TimeSpan expiresIn);
        /// <summary>
        /// Duplicates the value stored under sourceKey into destKey.
        /// </summary>
        void Copy(string sourceKey, string destKey);

        /// <summary>
        /// The reader gets a stream over the value along with its length in bytes.
        /// </summary>
        void Read(string key, Action<Stream, int> reader);
        byte[] Read(string key);
        byte[] ReadAndUpdate(string key, Func<byte[]> generator, TimeSpan expiresIn);

        T ReadObject<T>(string key) where T : class;
        void StoreObject<T>(string key, T value, TimeSpan expiresIn) where T : class;
	}

	/// <summary>
	/// Base of the caches. Each ICacheSync call runs its Impl only when the cache is not disabled
	/// and the operation's option is set; otherwise a read misses and the rest does nothing.
	/// </summary>
	public abstract class Cache : ICache
	{
		protected readonly string cachePath;
		private readonly ReaderWriterLockSlim cacheLock = new ReaderWriterLockSlim();

		protected Cache(DirectoryInfo folder)
		{
			this.cachePath = folder.FullName;
			this.Options = CacheOptions.Defaults;
			this.Serializer = new JsonCacheSerializer();
		}

		/// <summary>
		/// A sub-cache starts with its parent's options, state and serializer.
		/// </summary>
		protected Cache(ICache parent, DirectoryInfo folder)
			: this(folder)
		{
			this.Options = parent.Options;
			this.IsDisabled = parent.IsDisabled;
			this.Serializer = parent.Serializer;
		}

		public CacheOptions Options { get; private set; }
		public bool IsDisabled { get; set; }
		public ICacheSerializer Serializer { get; set; }

		public void SetOption(CacheOptions option, bool enable)
		{
			this.Options = enable ? this.Options | option : this.Options & ~option;
		}

		public bool HasOption(CacheOptions option)
		{
			return (this.Options & option) == option;
		}

		private bool IsAllowed(CacheOptions option)
		{
			return !this.IsDisabled && this.HasOption(option);
		}

		public abstract ICache GetSubFolder(string name);
		public abstract string GetPathForKey(string key);
		public abstract IEnumerable<FileInfo> ListAllFiles(Predicate<FileInfo> predicate);
		public abstract Task Vacuum(bool recursive = false);

		protected abstract void RemoveAllImpl();
		protected abstract void RemoveImpl(string key);
		protected abstract void StoreImpl(string key, byte[] value, TimeSpan expiresIn);
		protected abstract void StoreImpl(string key, Action<Stream> writer, TimeSpan expiresIn);
		protected abstract void CopyImpl(string sourceKey, string destKey);
		protected abstract void ReadImpl(string key, Action<Stream, int> reader);

		/// <summary>
		/// Reads through ReadImpl(key, reader): null when the reader gets no stream, else the
		/// stream's length bytes.
		/// </summary>
		protected virtual byte[] ReadImpl(string key)
		{
			byte[] data = null;
			this.ReadImpl(key, (stream, length) => {
				if (stream != null)
				{
					data = new byte[length];
					stream.ReadExactly(data, 0, length);
				}
			});
			return data;
		}

		public virtual void PerformWithReadLock(Action action)
		{
			this.PerformWithReadLock(() => { action(); return true; });
		}

		protected virtual T PerformWithReadLock<T>(Func<T> action)
		{
			this.cacheLock.EnterReadLock();
			try
			{
				return action();
			}
			finally
			{
				this.cacheLock.ExitReadLock();
			}
		}

		public virtual void PerformWithWriteLock(Action action)
		{
			this.cacheLock.EnterWriteLock();
			try
			{
				action();
			}
			finally
			{
				this.cacheLock.ExitWriteLock();
			}
		}

		public void RemoveAll()
		{
			if (this.IsAllowed(CacheOptions.Delete))
				this.RemoveAllImpl();
		}

		public void Remove(string key)
		{
			if (this.IsAllowed(CacheOptions.Delete))
				this.RemoveImpl(key);
		}

		public void Store(string key, byte[] value, TimeSpan expiresIn)
		{
			if (this.IsAllowed(CacheOptions.Write))
				this.StoreImpl(key, value, expiresIn);
		}

		public void Store(string key, Action<Stream> writer, TimeSpan expiresIn)
		{
			if (this.IsAllowed(CacheOptions.Write))
				this.StoreImpl(key, writer, expiresIn);
		}

		public void Copy(string sourceKey, string destKey)
		{
			if (this.IsAllowed(CacheOptions.Write))
				this.CopyImpl(sourceKey, destKey);
		}

		public void Read(string key, Action<Stream, int> reader)
		{
			if (this.IsAllowed(CacheOptions.Read))
				this.ReadImpl(key, reader);
			else
				reader(null, 0);
		}

		public byte[] Read(string key)
		{
			return this.IsAllowed(CacheOptions.Read) ? this.ReadImpl(key) : null;
		}

		/// <summary>
		/// On a miss the generator runs, and a non-null result is stored and returned.
		/// </summary>
		public byte[] ReadAndUpdate(string key, Func<byte[]> generator, TimeSpan expiresIn)
		{
			var data = this.Read(key);
			if (data == null)
			{
				data = generator();
				if (data != null)
					this.Store(key, data, expiresIn);
			}
			return data;
		}

		public T ReadObject<T>(string key) where T : class
		{
			var data = this.Read(key);
			return data == null ? null : this.Serializer.DeserializeObject<T>(data);
		}

		public void StoreObject<T>(string key, T value, TimeSpan expiresIn) where T : class
		{
			this.Store(key, this.Serializer.SerializeObject(value), expiresIn);
		}

		public Task RemoveAsync(string key)
		{
			return Task.Run(() => this.Remove(key));
		}

		public Task StoreAsync(string key, byte[] value, TimeSpan expiresIn)
		{
			return Task.Run(() => this.Store(key, value, expiresIn));
		}

		public Task StoreAsync(string key, Action<Stream> writer, TimeSpan expiresIn)
		{
			return Task.Run(() => this.Store(key, writer, expiresIn));
		}

		public Task<byte[]> ReadAsync(string key)
		{
			return Task.Run(() => this.Read(key));
		}

		public Task<byte[]> ReadAndUpdateAsync(string key, Func<byte[]> generator, TimeSpan expiresIn)
		{
			return Task.Run(() => this.ReadAndUpdate(key, generator, expiresIn));
		}

		public Task<T> ReadObjectAsync<T>(string key) where T : class
		{
			return Task.Run(() => this.ReadObject<T>(key));
		}

		public Task StoreObjectAsync<T>(string key, T value, TimeSpan expiresIn) where T : class
		{
			return Task.Run(() => this.StoreObject(key, value, expiresIn));
		}
	}
}
