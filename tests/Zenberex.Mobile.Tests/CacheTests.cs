/*
 * Runs one set of ICache tests against both DiskCache and DatabaseCache. Each subclass builds the
 * shared cache field over storage in the test's folder and answers IsStored by looking at that
 * storage directly, past expiry and options. The tests store, read, copy, remove and vacuum
 * entries, using a one-hour lifetime for fresh entries and a negative one for entries already
 * expired when stored. They also check how options, sub-folders and JSON objects behave, and the
 * subclasses add checks for what only their storage has.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Xunit;
using Zenberex.Mobile.Cache;
using Zenberex.Mobile.Cache.Storage;
using Zenberex.Mobile.Data.Db;

namespace Zenberex.Mobile.Tests
{
    /// <summary>
    /// Serialized as JSON by the object tests; Newtonsoft.Json writes its properties in declared
    /// order.
    /// </summary>
    public class Note
    {
        public string Title { get; set; }
        public int Count { get; set; }
    }

    /// <summary>
    /// What DiskCache and DatabaseCache both do, run once for each.
    /// </summary>
    public abstract class CacheTests : TempFolderTest
    {
        protected static readonly TimeSpan Hour = TimeSpan.FromHours(1);
        /// <summary>
        /// A negative lifetime puts the expiry one second before the moment of storing.
        /// </summary>
        protected static readonly TimeSpan Expired = TimeSpan.FromSeconds(-1);
        protected ICache cache;

        /// <summary>
        /// Whether the entry is still held, whether or not it reads as a miss.
        /// </summary>
        protected abstract bool IsStored(string key);

        protected static byte[] Bytes(string text)
        {
            return Encoding.UTF8.GetBytes(text);
        }

        protected static string Text(byte[] data)
        {
            return data == null ? null : Encoding.UTF8.GetString(data);
        }

        protected static string ReadWithReader(ICache cache, string key)
        {
            string text = null;
            cache.Read(key, (stream, length) => {
                // A miss may come as a null stream; text stays null unless a stream arrives, so a
                // miss yields null either way.
                if (stream != null) {
                    var data = new byte[length];
                    // ReadExactly fills all length bytes or throws, so a short entry fails the
                    // test.
                    stream.ReadExactly(data);
                    text = Encoding.UTF8.GetString(data);
                }
            });
            return text;
        }

        [Fact]
        public void StoresBytesAndWritersAndReadsThemBack()
        {
            cache.Store("bytes", Bytes("one"), Hour);
            cache.Store("writer", stream => stream.Write(Bytes("two")), Hour);

            Assert.Equal("one", Text(cache.Read("bytes")));
            Assert.Equal("two", ReadWithReader(cache, "writer"));
            Assert.Null(cache.Read("missing"));
            Assert.Null(ReadWithReader(cache, "missing"));
        }

        [Fact]
        public void ExpiredEntryReadsAsMiss()
        {
            cache.Store("old", Bytes("old"), Expired);

            Assert.Null(cache.Read("old"));
            Assert.Null(ReadWithReader(cache, "old"));
        }

        [Fact]
        public async Task NeverExpiresKeepsAnExpiredEntry()
        {
            cache.Store("old", Bytes("old"), Expired);
            // Turned on after storing, the option still lets the already expired entry be read,
            // copied and kept through a vacuum.
            cache.SetOption(CacheOptions.NeverExpires, true);

            Assert.Equal("old", Text(cache.Read("old")));
            cache.Copy("old", "copy");
            Assert.Equal("old", Text(cache.Read("copy")));
            await cache.Vacuum();
            Assert.True(IsStored("old"));
        }

        [Fact]
        public void RemoveAndRemoveAllDeleteEntries()
        {
            cache.Store("a", Bytes("a"), Hour);
            cache.Store("b", Bytes("b"), Hour);

            cache.Remove("a");
            Assert.Null(cache.Read("a"));
            Assert.Equal("b", Text(cache.Read("b")));
            cache.RemoveAll();
            Assert.Null(cache.Read("b"));
        }

        [Fact]
        public void CopyDuplicatesAFreshEntryOnly()
        {
            cache.Store("source", Bytes("data"), Hour);
            cache.Store("stale", Bytes("data"), Expired);

            cache.Copy("source", "copy");
            // Copying an expired source writes nothing under the new key.
            cache.Copy("stale", "stale copy");

            Assert.Equal("data", Text(cache.Read("copy")));
            Assert.Equal("data", Text(cache.Read("source")));
            Assert.Null(cache.Read("stale copy"));
        }

        [Fact]
        public void SubFolderKeysAreNotSeenByTheParent()
        {
            var sub = cache.GetSubFolder("sub");
            sub.Store("key", Bytes("inner"), Hour);

            Assert.Equal("inner", Text(sub.Read("key")));
            Assert.Null(cache.Read("key"));
        }

        [Fact]
        public async Task VacuumRemovesOnlyExpiredEntries()
        {
            cache.Store("fresh", Bytes("fresh"), Hour);
            cache.Store("stale", Bytes("stale"), Expired);

            await cache.Vacuum();

            Assert.True(IsStored("fresh"));
            Assert.False(IsStored("stale"));
        }

        [Fact]
        public async Task ObjectsRoundTripThroughJson()
        {
            cache.StoreObject("note", new Note { Title = "a", Count = 1 }, Hour);
            await cache.StoreObjectAsync("async note", new Note { Title = "b", Count = 2 }, Hour);

            Assert.Equal(1, cache.ReadObject<Note>("note").Count);
            Assert.Equal("b", (await cache.ReadObjectAsync<Note>("async note")).Title);
            // The raw bytes are the JSON text, with Title before Count as declared.
            Assert.Equal("{\"Title\":\"b\",\"Count\":2}", Text(cache.Read("async note")));
            Assert.Null(cache.ReadObject<Note>("missing"));
        }

        [Fact]
        public void ReadAndUpdateGeneratesOnAMissOnly()
        {
            var calls = 0;
            Func<byte[]> generator = () => { calls++; return Bytes("made"); };

            Assert.Equal("made", Text(cache.ReadAndUpdate("key", generator, Hour)));
            Assert.Equal("made", Text(cache.ReadAndUpdate("key", generator, Hour)));
            // The first call misses and stores the generated bytes for an hour; the second finds
            // them, so the generator runs once.
            Assert.Equal(1, calls);
            Assert.Equal("made", Text(cache.Read("key")));
        }

        [Fact]
        public void OptionsAndDisablingGateEachOperation()
        {
            cache.Store("kept", Bytes("kept"), Hour);

            cache.SetOption(CacheOptions.Write, false);
            cache.Store("unwritten", Bytes("x"), Hour);
            cache.SetOption(CacheOptions.Write, true);
            // A store made while Write is off leaves nothing, even once Write is back on.
            Assert.Null(cache.Read("unwritten"));

            cache.SetOption(CacheOptions.Delete, false);
            cache.Remove("kept");
            cache.RemoveAll();
            cache.SetOption(CacheOptions.Delete, true);
            Assert.Equal("kept", Text(cache.Read("kept")));

            cache.SetOption(CacheOptions.Read, false);
            Assert.Null(cache.Read("kept"));
            Assert.Null(ReadWithReader(cache, "kept"));
            cache.SetOption(CacheOptions.Read, true);

            cache.IsDisabled = true;
            cache.Store("disabled", Bytes("x"), Hour);
            // IsDisabled drops the store and hides entries from reads without deleting them, as
            // the last read shows.
            Assert.Null(cache.Read("kept"));
            cache.IsDisabled = false;
            Assert.Null(cache.Read("disabled"));
            Assert.Equal("kept", Text(cache.Read("kept")));
        }
    }

    public class DiskCacheTests : CacheTests
    {
        public DiskCacheTests()
        {
            cache = new DiskCache(new DirectoryInfo(Path.Combine(folder, "cache")));
        }

        protected override bool IsStored(string key)
        {
            // GetPathForKey gives the entry's file; whether it exists ignores expiry and options.
            return File.Exists(cache.GetPathForKey(key));
        }

        [Fact]
        public void SubFolderStartsWithTheParentsOptions()
        {
            cache.SetOption(CacheOptions.Write, false);
            var sub = cache.GetSubFolder("sub");
            sub.Store("key", Bytes("x"), Hour);

            // The sub-folder starts with Write off, taken from its parent, so its store was
            // dropped.
            Assert.Null(sub.Read("key"));
        }

        [Fact]
        public void ListAllFilesFiltersTheFolder()
        {
            cache.Store("a", Bytes("a"), Hour);
            cache.Store("b", Bytes("b"), Hour);
            cache.GetSubFolder("sub").Store("a2", Bytes("a2"), Hour);

            // Entries are files named key plus .tmp. Only the top folder is listed, so "a2" in the
            // sub-folder is not matched, and "b.tmp" fails the filter.
            Assert.Equal(new[] { "a.tmp" }, cache.ListAllFiles(f => f.Name.StartsWith("a")).Select(f => f.Name));
        }

        [Fact]
        public async Task RecursiveVacuumReachesSubFolders()
        {
            var sub = cache.GetSubFolder("sub");
            sub.Store("stale", Bytes("stale"), Expired);

            await cache.Vacuum();
            Assert.True(File.Exists(sub.GetPathForKey("stale")));
            // Plain Vacuum stays in the cache's own folder; passing true also vacuums sub-folders.
            await cache.Vacuum(true);
            Assert.False(File.Exists(sub.GetPathForKey("stale")));
        }

        [Fact]
        public async Task VacuumKeepsFilesThatAreNotEntries()
        {
            var notes = Path.Combine(folder, "cache", "notes.txt");
            File.WriteAllText(notes, "kept");

            await cache.Vacuum();
            // notes.txt is not an entry of the cache, so vacuum leaves it.
            Assert.True(File.Exists(notes));
        }
    }

    public class DatabaseCacheTests : CacheTests
    {
        /// <summary>
        /// A random name per test keeps each test's entries in a database file of its own.
        /// </summary>
        readonly string databaseName = Path.GetRandomFileName() + ".db";

        public DatabaseCacheTests()
        {
            // The host's part: a phone's app sandbox has the Library folder.
            Directory.CreateDirectory(Locations.CacheFolder);
            // The database file lands in Locations.CacheFolder, which must exist beforehand.
            cache = new DatabaseCache(databaseName);
        }

        public override void Dispose()
        {
            // The database lies in the shared cache folder rather than the temp folder, so it is
            // deleted here.
            File.Delete(Path.Combine(Locations.CacheFolder, databaseName));
            base.Dispose();
        }

        protected override bool IsStored(string key)
        {
            // Root-level keys are stored with a "." prefix, so "old" is kept as ".old".
            // GetDatabase by name alone works here because the cache has registered its database.
            return DatabaseManager.Instance.GetDatabase(databaseName).Sync.FindByPrimaryKey<DatabaseCacheEntry>("." + key) != null;
        }

        [Fact]
        public void ExpiredEntryIsDeletedOnlyWithDelete()
        {
            cache.Store("old", Bytes("old"), Expired);

            cache.SetOption(CacheOptions.Delete, false);
            // With Delete off, reading the expired entry reports a miss but leaves the row; with
            // Delete on, the same read removes it.
            Assert.Null(cache.Read("old"));
            Assert.True(IsStored("old"));
            cache.SetOption(CacheOptions.Delete, true);
            Assert.Null(cache.Read("old"));
            Assert.False(IsStored("old"));
        }
    }
}
