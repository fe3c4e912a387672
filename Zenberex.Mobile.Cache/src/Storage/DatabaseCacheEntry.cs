using System;
using SQLite;

namespace Zenberex.Mobile.Cache.Storage
{
    /// <summary>
    /// One row of the cache's table: the key with its folder prefix, the value, and when it
    /// expires (UTC).
    /// </summary>
    public class DatabaseCacheEntry
    {
        [PrimaryKey]
        public string Key { get; set; }

        public byte[] Value { get; set; }

        public DateTime ExpiresAt { get; set; }
    }
}
