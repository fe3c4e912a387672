using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SQLite;
using Xunit;
using Zenberex.Mobile.Data.Db;

namespace Zenberex.Mobile.Tests
{
    public class Item
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string Name { get; set; }
        public int Size { get; set; }
    }

    public class TextRow
    {
        [Column("text")]
        public string Text { get; set; }
    }

    public class NumberRow
    {
        [Column("number")]
        public int Number { get; set; }
    }

    /// <summary>
    /// Keeps its database in the test's temp folder and records every schema upgrade it runs.
    /// </summary>
    public class TestInitializer : AbstractDatabaseInitializer
    {
        readonly string folder;
        public readonly List<int> Upgrades = new List<int>();
        public bool Fails;

        public TestInitializer(string folder, string schemaKey = "default", int version = 1)
        {
            this.folder = folder;
            SchemaKey = schemaKey;
            DatabaseVersion = version;
            DatabaseFileName = "test.db";
        }

        public string Asset { set { DatabaseAssetFileName = value; } }
        public AutoVacuumModes VacuumMode { set { AutoVacuumMode = value; } }

        public override string DatabaseLocation => Path.Combine(folder, DatabaseFileName);

        protected override void UpgradeDatabaseSchema(ISQDatabase db, int oldVersion)
        {
            Upgrades.Add(oldVersion);
            db.CreateTable<Item>();
            if (Fails)
                throw new InvalidOperationException("upgrade failed");
        }
    }

    /// <summary>
    /// Gives each test a temp folder of its own, removed after it.
    /// </summary>
    public abstract class TempFolderTest : IDisposable
    {
        protected readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        protected TempFolderTest()
        {
            Directory.CreateDirectory(folder);
        }

        public virtual void Dispose()
        {
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// The manager keeps every name for the life of the process, so each test opens its own.
        /// </summary>
        protected static ISQDatabase Open(TestInitializer initializer)
        {
            return WaitForVersion(DatabaseManager.Instance.GetDatabase(initializer.DatabaseLocation, initializer), initializer);
        }

        /// <summary>
        /// The version row is written by a task of its own: waits until it holds the initializer's version.
        /// </summary>
        protected static ISQDatabase WaitForVersion(ISQDatabase db, TestInitializer initializer)
        {
            Assert.True(SpinWait.SpinUntil(() => db.Sync.Query<TextRow>(
                "select value as text from _zenberex_mobile_v2_dbsettings_ where key = ? and value = ?",
                initializer.SchemaKey + ".vdb.version", initializer.DatabaseVersion.ToString()).Count == 1, TimeSpan.FromSeconds(10)));
            return db;
        }
    }

    public class DatabaseTests : TempFolderTest
    {
#if ANDROID
        static readonly string AssetFolder = Path.Combine(AppContext.BaseDirectory, "Assets");
#else
        static readonly string AssetFolder = AppContext.BaseDirectory;
#endif

        ISQDatabaseSynchronous OpenItems(params string[] names)
        {
            var db = Open(new TestInitializer(folder)).Sync;
            db.InsertAll(names.Select(n => new Item { Name = n, Size = n.Length }));
            return db;
        }

        static string Names(IEnumerable<Item> items)
        {
            return string.Join(",", items.OrderBy(i => i.Id).Select(i => i.Name));
        }

        [Fact]
        public void ManagerSharesOneConnectionPerFileAndUpgradesEachSchema()
        {
            var manager = DatabaseManager.Instance;
            var first = new TestInitializer(folder, "first");
            var second = new TestInitializer(folder, "second");
            manager.RegisterDatabase(folder + "/first", first);

            Assert.True(manager.IsDatabaseRegistered(folder + "/first"));
            Assert.False(manager.IsDatabaseRegistered(folder + "/second"));
            var db = manager.GetDatabase(folder + "/first");
            Assert.Same(db, manager.GetDatabase(folder + "/first"));
            Assert.Same(db, manager.GetDatabase(folder + "/second", second));
            Assert.Equal(new[] { 0 }, first.Upgrades);
            Assert.Equal(new[] { 0 }, second.Upgrades);
            Assert.Throws<ArgumentOutOfRangeException>(() => manager.GetDatabase(folder + "/never"));

            WaitForVersion(db, first);
            WaitForVersion(db, second);
            var upgraded = new TestInitializer(folder, "first", 3);
            WaitForVersion(new DatabaseManager().GetDatabase("first", upgraded), upgraded);
            Assert.Equal(new[] { 1 }, upgraded.Upgrades);
        }

        [Fact]
        public void FailedUpgradeRunsAgainOnTheNextOpen()
        {
            Assert.Throws<InvalidOperationException>(() => new TestInitializer(folder) { Fails = true }.OpenDatabase());
            var created = new TestInitializer(folder);
            Open(created);
            Assert.Equal(new[] { 0 }, created.Upgrades);

            Assert.Throws<InvalidOperationException>(() => new TestInitializer(folder, "default", 2) { Fails = true }.OpenDatabase());
            var upgraded = new TestInitializer(folder, "default", 2);
            WaitForVersion(new DatabaseManager().GetDatabase("default", upgraded), upgraded);
            Assert.Equal(new[] { 1 }, upgraded.Upgrades);
        }

        [Fact]
        public void SyncWritesInsertUpdateAndUpsert()
        {
            var db = OpenItems("a", "b", "c");
            var items = db.All<Item>();
            items[0].Name = "A";
            Assert.Equal(1, db.Update(items[0]));
            items[1].Name = "B";
            items[2].Name = "C";
            Assert.Equal(2, db.UpdateAll(items.Skip(1)));
            Assert.Equal(1, db.Insert(new Item { Name = "d" }));

            items[0].Name = "AA";
            Assert.Equal(1, db.Upsert(items[0], i => i.Id));
            Assert.Equal(2, db.UpsertAll(new[] { items[1], new Item { Id = 99, Name = "e" } }, i => i.Id));

            Assert.Equal("AA,B,C,d,e", Names(db.All<Item>()));
        }

        [Fact]
        public void SyncReadsFindAndQuery()
        {
            var db = OpenItems("a", "bb", "ccc");

            Assert.Equal("bb", db.FindByPrimaryKey<Item>(2).Name);
            Assert.Null(db.FindByPrimaryKey<Item>(9));
            Assert.Equal("ccc", db.FindOne<Item>(i => i.Size == 3).Name);
            Assert.Equal("bb,ccc", Names(db.Query<Item>("select * from Item where Size > ?", 1)));
            Assert.Equal("ccc,bb", string.Join(",", db.Query<Item>(t => t.Where(i => i.Size > 1).OrderByDescending(i => i.Size)).Select(i => i.Name)));
        }

        [Fact]
        public void SyncDeletesClearAndResetAutonumber()
        {
            var db = OpenItems("a", "b", "c", "d", "e");
            var items = db.All<Item>();

            Assert.Equal(1, db.Delete(items[0]));
            Assert.Equal(2, db.Delete<Item>(items.Skip(1).Take(2)));
            Assert.Equal(1, db.Delete<Item>(t => t.Where(i => i.Name == "d")));
            Assert.Equal("e", Names(db.All<Item>()));

            db.ResetAutonumberIfTableIsEmpty<Item>();
            db.Insert(new Item { Name = "f" });
            Assert.Equal(6, db.FindOne<Item>(i => i.Name == "f").Id);
            db.ClearTable<Item>();
            Assert.Empty(db.All<Item>());
            db.ResetAutonumberIfTableIsEmpty<Item>();
            var next = new Item { Name = "g" };
            db.Insert(next);
            Assert.Equal(1, next.Id);
        }

        [Fact]
        public async Task AsyncCallsReachTheSameTable()
        {
            var db = Open(new TestInitializer(folder));

            Assert.Equal(2, await db.InsertAllAsync(new[] { new Item { Name = "a" }, new Item { Name = "b" } }));
            var a = await db.FindOneAsync<Item>(i => i.Name == "a");
            a.Name = "A";
            Assert.Equal(2, await db.UpsertAllAsync(new[] { a, new Item { Name = "c" } }, i => i.Id));
            Assert.Equal(1, await db.DeleteAsync<Item>(t => t.Where(i => i.Name == "b")));
            Assert.Equal("A,c", Names(await db.AllAsync<Item>()));
            Assert.Equal("c", (await db.QueryAsync<Item>("select * from Item where Id = ?", 3)).Single().Name);
        }

        List<string> Indexes(ISQDatabaseSynchronous db)
        {
            return db.Query<TextRow>("select name as text from sqlite_master where type = 'index' and tbl_name = 'Item'")
                .Select(r => r.Text).OrderBy(n => n).ToList();
        }

        [Fact]
        public void StructureIndexesDropAndVacuum()
        {
            var db = Open(new TestInitializer(folder)).Sync;

            db.CreateIndex<Item>(i => i.Name);
            db.CreateMultiColumnIndex<Item>(i => i.Name, i => i.Size);
            db.CreateUniqueMultiColumnIndex<Item>(i => i.Size, i => i.Name);
            Assert.Equal(new[] { "Item_Name", "Item_Name_Size", "Item_Size_Name" }, Indexes(db));
            Assert.Throws<ArgumentException>(() => db.CreateMultiColumnIndex<Item>(i => i.Name + "x"));

            db.Insert(new Item { Name = "a", Size = 1 });
            Assert.Throws<SQLiteException>(() => db.Insert(new Item { Name = "a", Size = 1 }));

            // Incremental auto-vacuum keeps freed pages in the free list until a vacuum.
            db.InsertAll(Enumerable.Range(0, 200).Select(n => new Item { Name = new string('x', 1000), Size = n + 2 }));
            db.ClearTable<Item>();
            Assert.NotEqual(0, db.Query<NumberRow>("select freelist_count as number from pragma_freelist_count").Single().Number);
            db.Vacuum();
            Assert.Equal(0, db.Query<NumberRow>("select freelist_count as number from pragma_freelist_count").Single().Number);

            db.DropTable<Item>();
            Assert.Empty(db.Query<TextRow>("select name as text from sqlite_master where name = 'Item'"));
        }

        [Theory]
        [InlineData(AutoVacuumModes.None, 0)]
        [InlineData(AutoVacuumModes.Full, 1)]
        [InlineData(AutoVacuumModes.Incremental, 2)]
        public void NewFileTakesTheAutoVacuumMode(AutoVacuumModes mode, int expected)
        {
            var db = Open(new TestInitializer(folder) { VacuumMode = mode }).Sync;

            Assert.Equal(expected, db.Query<NumberRow>("select auto_vacuum as number from pragma_auto_vacuum").Single().Number);
        }

        [Theory]
        [InlineData(".db")]
        [InlineData(".db.gz")]
        public void EmptyFileIsSeededFromTheAsset(string extension)
        {
            var source = Path.Combine(folder, "source.db");
            using (var seed = new SQLiteConnection(source)) {
                seed.CreateTable<Item>();
                seed.Insert(new Item { Name = "seeded" });
            }
            var asset = Path.GetFileName(folder) + extension;
            Directory.CreateDirectory(AssetFolder);
            using (var input = File.OpenRead(source))
            using (var output = File.Create(Path.Combine(AssetFolder, asset)))
            using (var target = extension.EndsWith(".gz") ? new GZipStream(output, CompressionMode.Compress) : (Stream)output) {
                input.CopyTo(target);
            }
            var initializer = new TestInitializer(folder) { Asset = asset };
            File.WriteAllBytes(initializer.DatabaseLocation, new byte[0]);

            try {
                Assert.Equal("seeded", Names(Open(initializer).Sync.All<Item>()));
            } finally {
                File.Delete(Path.Combine(AssetFolder, asset));
            }
        }
    }
}
