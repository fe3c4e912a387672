/*
 * Defines the contract for a keyed byte cache: a flags enum of per-cache options, plus synchronous
 * and Task-returning operation sets that ICache combines with option switches, a serializer,
 * subfolders and key-to-path mapping. Byte, stream and object variants of store and read sit side
 * by side, each taking an expiry span where it writes.
 */
using System;
using System.IO;
using System.Threading.Tasks;

namespace Zenberex.Mobile.Cache
{
	/// <summary>
	/// Flags so options combine bitwise; each single option owns a distinct bit, and None is zero.
	/// </summary>
	[Flags]
	public enum CacheOptions
	{
		None = 0x0,
		NeverExpires = 0x1,
		Read = 0x2,
		Write = 0x4,
		Delete = 0x8,
		AllowVacuum = 0x10,

		ReadWrite = Read | Write,
		ReadWriteDelete = Read | Write | Delete,
		ReadWriteDeleteVacuum = Read | Write | Delete | AllowVacuum,
		/// <summary>
		/// Same value as ReadWriteDeleteVacuum, 0x1E, so the defaults leave NeverExpires off and
		/// entries can expire.
		/// </summary>
		Defaults = Read | Write | Delete | AllowVacuum
	}

	public interface ICache : ICacheAsync, ICacheSync
	{
		CacheOptions Options { get; }
		bool IsDisabled { get; set; }
		Serializers.ICacheSerializer Serializer { get; set; } 

		ICache GetSubFolder(string name);
		void SetOption(CacheOptions option, bool enable);
		bool HasOption(CacheOptions option);
		string GetPathForKey(string key);
	}

	public interface ICacheAsync
	{
		Task Vacuum (bool recursive = false);
		Task RemoveAsync (string key);
		Task StoreAsync (string key, byte[] value, TimeSpan expiresIn);
		Task StoreAsync(string key, Action<Stream> writer, TimeSpan expiresIn);
		Task<byte[]> ReadAsync (string key);
		Task<byte[]> ReadAndUpdateAsync (string key, Func<byte[]> generator, TimeSpan expiresIn);
		Task<T> ReadObjectAsync<T>(string key) where T : class;
		Task StoreObjectAsync<T>(string key, T value, TimeSpan expiresIn) where T : class;
	}

	public interface ICacheSync
	{
		void RemoveAll();

		System.Collections.Generic.IEnumerable<FileInfo> ListAllFiles (Predicate<FileInfo> predicate);

		void Remove (string key);
		void Store (string key, byte[] value, TimeSpan expiresIn);
		void Store(string key, Action<Stream> writer, TimeSpan expiresIn);
		void Copy (string sourceKey, string destKey);

		/// <summary>
		/// In DiskCache the callback runs once per read, receiving a null stream and 0 for a
		/// missing, empty or expired entry.
		/// </summary>
		void Read(string key, Action<Stream, int> reader);

		byte[] Read (string key);
		byte[] ReadAndUpdate (string key, Func<byte[]> generator, TimeSpan expiresIn);
		T ReadObject<T>(string key) where T : class;
		void StoreObject<T>(string key, T value, TimeSpan expiresIn) where T : class;
	}
}
