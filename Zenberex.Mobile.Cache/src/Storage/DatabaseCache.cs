/*
 * Keeps cache entries as rows of a DatabaseCacheEntry table in a named database instead of files.
 * The base Cache checks options and the disabled flag, then calls the Impl overrides here, which
 * prefix the key with the folder name and find, upsert or delete rows through the synchronous db
 * handle. Expired rows read as misses and may be deleted on read or copy. Sub-folders use the same
 * database name and differ only by key prefix, and the lock methods run their action without
 * locking.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Linq;
using System.Linq.Expressions;
using Zenberex.Mobile.Cache.Storage;
using SQLite;
using System.Threading.Tasks;
using System.Collections;
using Zenberex.Mobile.Data.Db;

namespace Zenberex.Mobile.Cache.Storage
{
    public class DatabaseCache : Cache
    {
        protected readonly Zenberex.Mobile.Data.Db.ISQDatabaseSynchronous db;

        protected string DatabaseName { get; set; }
        protected string FolderName { get; set; }

        public DatabaseCache()
            : this("zenberex-mobile-cache.db")
        {
        }

        public DatabaseCache(string databasename, string folderName = null)
            : base(new DirectoryInfo(Locations.CacheFolder))
        {
            this.DatabaseName = SanitizeDatabaseFilename(databasename);
            this.FolderName = folderName;
            // The synchronous handle from GetDatabase, called with the sanitized name and an
            // initializer for that name, serves every later query.
            this.db = DatabaseManager.Instance.GetDatabase(this.DatabaseName, new DatabaseCacheDbInitializer(this.DatabaseName)).Sync;
        }

        public DatabaseCache(ICache parent, string databasename, string folderName)
            : this(databasename, folderName)
        {

        }

        /// <summary>
        /// Builds the row key as folder, dot, key with an exactly sized buffer; FolderName
        /// "img/thumbs" and key "a1" give "img/thumbs.a1", and with no folder the key becomes
        /// ".a1".
        /// </summary>
        string TransformKey(string key)
        {
            int count =
                1 // dot
                + (this.FolderName == null ? 0 : this.FolderName.Length)
                + key.Length;
            StringBuilder sb = new StringBuilder(count);
            sb.Append(this.FolderName == null ? "" : this.FolderName);
            sb.Append('.');
            sb.Append(key);
            return sb.ToString();
        }

        public override ICache GetSubFolder(string name)
        {
            string folder = name;
            if (FolderName != null)
            {
                // Nested folders join with a slash, so "img" then "thumbs" gives the prefix
                // "img/thumbs".
                folder = string.Format("{0}/{1}", FolderName, name);
            }
            return new DatabaseCache(this, this.DatabaseName, folder);
        }

        string SanitizeDatabaseFilename(string name)
        {
            // Drops every character outside letters, digits, dot, underscore and hyphen, so "my
            // cache!.db" becomes "mycache.db".
            return System.Text.RegularExpressions.Regex.Replace(name, @"[^a-zA-Z0-9\._\-]", "");
        }

        /// <summary>
        /// The lock overrides run the action directly on the calling thread, bypassing the base
        /// class's ReaderWriterLockSlim.
        /// </summary>
        public override void PerformWithReadLock(Action ac)
        {
            ac();
        }

        protected override T PerformWithReadLock<T>(Func<T> ac)
        {
            return ac();
        }

        public override void PerformWithWriteLock(Action ac)
        {
            ac();
        }

        protected override void RemoveAllImpl()
        {
            this.db.ClearTable<DatabaseCacheEntry>();
        }

        public override System.Collections.Generic.IEnumerable<System.IO.FileInfo> ListAllFiles(Predicate<FileInfo> predicate)
        {
            // Entries live in rows, not files, so the result is empty whatever the predicate.
            return new FileInfo[] { };
        }

        public override string GetPathForKey(string key)
        {
            // Returns the key unchanged, without the folder prefix used for the row.
            return key;
        }

        public override Task Vacuum(bool recursive = false)
        {
            return Task.Factory.StartNew(() =>
            {
                // Captured once so every row is compared with the same instant.
                var now = DateTime.UtcNow;
                // Deletes expired rows from the whole table, not only this folder; none while
                // entries never expire.
                if (!this.HasOption(CacheOptions.NeverExpires))
                {
                    this.db.Delete<DatabaseCacheEntry>(sql => sql.Where(t => t.ExpiresAt < now));
                }
                this.db.Vacuum();
            }, TaskCreationOptions.LongRunning);
        }

        protected override void RemoveImpl(string key)
        {
            key = this.TransformKey(key);
            // Matches the prefixed key exactly, so only this folder's entry is removed.
            this.db.Delete<DatabaseCacheEntry>(sql => sql.Where(t => t.Key == key));
        }

        protected override void StoreImpl(string key, byte[] value, TimeSpan expiresIn)
        {
            key = this.TransformKey(key);
            // The upsert on Key replaces any existing row; an expiresIn of ten minutes sets
            // ExpiresAt to ten minutes after the current UTC time.
            this.db.Upsert<DatabaseCacheEntry>(new DatabaseCacheEntry { Key = key, Value = value, ExpiresAt = DateTime.UtcNow.Add(expiresIn) }, t => t.Key);
        }

        protected override void StoreImpl(string key, Action<Stream> writer, TimeSpan expiresIn)
        {
            using (var ms = new MemoryStream())
            {
                // The writer's whole output is buffered in memory before it is stored as one
                // array.
                writer(ms);
                this.StoreImpl(key, ms.ToArray(), expiresIn);
            }
        }

        protected override void CopyImpl(string sourceKey, string destKey)
        {
            sourceKey = this.TransformKey(sourceKey);
            destKey = this.TransformKey(destKey);

            var value = this.db.FindByPrimaryKey<DatabaseCacheEntry>(sourceKey);
            if (value != null)
            {
                // An expired source is never copied, whether or not the Delete option lets it be
                // removed, unless entries never expire.
                if (value.ExpiresAt < DateTime.UtcNow && !this.HasOption(CacheOptions.NeverExpires))
                {
                    // remove entry and do not copy
                    // also do not return data
                    if (this.HasOption(CacheOptions.Delete))
                    {
                        this.db.Delete(value);
                    }
                    return;
                }
                // The copy keeps the source's ExpiresAt, so both entries expire at the same moment
                // and the destination's lifetime is not renewed.
                this.db.Upsert<DatabaseCacheEntry>(new DatabaseCacheEntry { Key = destKey, Value = value.Value, ExpiresAt = value.ExpiresAt }, t => t.Key);
            }
        }

        protected override byte[] ReadImpl(string key)
        {
            key = this.TransformKey(key);

            var value = this.db.FindByPrimaryKey<DatabaseCacheEntry>(key);
            if (value == null)
            {
                return null;
            }
            // An expired entry reads as a miss, unless entries never expire; it is removed only
            // when Delete is enabled.
            if (value.ExpiresAt < DateTime.UtcNow && !this.HasOption(CacheOptions.NeverExpires))
            {
                if (this.HasOption(CacheOptions.Delete))
                {
                    this.db.Delete(value);
                }
                return null;
            }
            // A stored empty array is returned as is, unlike the stream overload below.
            return value.Value;
        }

        protected override void ReadImpl(string key, Action<Stream, int> reader)
        {
            var data = this.ReadImpl(key);

            // An empty value is reported like a miss, so the reader gets (null, 0) even though the
            // byte-array read returns the empty array.
            if (data == null || data.Length == 0)
            {
                reader(null, 0);
                return;
            }

            // The stream wraps the stored array and is disposed once the reader returns, so the
            // reader must finish with it inside the callback.
            using (var stream = new MemoryStream(data))
            {
                reader(stream, data.Length);
            }
        }
    }
}
