using System;
using System.Collections.Generic;
using System.IO;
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
}
