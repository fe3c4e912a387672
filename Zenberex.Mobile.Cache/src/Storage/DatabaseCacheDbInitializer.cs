using Zenberex.Mobile.Data.Db;

namespace Zenberex.Mobile.Cache.Storage
{
    /// <summary>
    /// The cache's database: one table of entries, in the Library folder where every portable
    /// database lies, the same folder as Locations.CacheFolder.
    /// </summary>
    public class DatabaseCacheDbInitializer : AbstractDatabaseInitializer
    {
        public DatabaseCacheDbInitializer(string databaseFileName)
        {
            this.DatabaseFileName = databaseFileName;
            this.SchemaKey = "zenberex-mobile-cache";
        }

        protected override void UpgradeDatabaseSchema(ISQDatabase db, int oldVersion)
        {
            db.CreateTable<DatabaseCacheEntry>();
        }
    }
}
