using System;
using System.IO;
using System.IO.Compression;

using Android.Content;
using Android.OS;

using SQLite;
using Zenberex.Mobile.Logging;

using Path = System.IO.Path;

namespace Zenberex.Mobile.Data.Db
{
    public abstract class AbstractDatabaseInitializer : IDatabaseInitializer
    {
        /// <summary>
        /// This is the suffix of the settings row key; with the default SchemaKey the key becomes
        /// "default.vdb.version".
        /// </summary>
        private const string DbVersionKey = "vdb.version";

        /// <summary>
        /// Starts at 1 so the getter never returns 0, which the version check reserves for a
        /// database that has no version row.
        /// </summary>
        private int _databaseVersion = 1;

        /// <summary>
        /// These are defaults that a subclass constructor can overwrite: incremental auto-vacuum,
        /// schema key "default", version 1, file "database.db" and no bundled asset.
        /// </summary>
        public AbstractDatabaseInitializer()
        {
            this.AutoVacuumMode = AutoVacuumModes.Incremental;
            SchemaKey = "default";
            DatabaseVersion = 1;
            StoreDateTimeAsTicks = false;
            DatabaseFileName = "database.db";
            DatabaseAssetFileName = null;
        }

        protected AutoVacuumModes AutoVacuumMode { get; set; }
        protected bool StoreDateTimeAsTicks { get; set; }
        /// <summary>
        /// The logger is resolved again on every access, so methods that log several times keep it
        /// in a local.
        /// </summary>
        protected ILogger InternalLog { get { return LogManager.GetCurrentClassLogger(this); } }

        public virtual ISQDatabase OpenDatabase()
        {
            // This must run before the connection is opened, because opening creates the file and
            // the asset copy would then find an existing file and skip this open.
            this.InitDatabaseConnection();
            var connection = this.CreateConnection();
            var database = new DatabaseConnection(connection);
            try
            {
                // Applied before this initializer creates any table, since SQLite switches
                // auto-vacuum on a database only while it has no tables, or through a later
                // VACUUM.
                this.InitializeAutoVacuumMode(database);
                this.InitializeDatabase(database);
            }
            catch
            {
                // A failed open releases its file before the exception goes on.
                connection.Dispose();
                throw;
            }
            return database;
        }

        /// <summary>
        /// DatabaseManager also calls this on an already open connection to the same file, so it
        /// must not assume a fresh connection; the subclass hook runs before the version check.
        /// </summary>
        public void InitializeDatabase(ISQDatabase db)
        {
            this.InitializeNewConnection(db);
            this.InitializeNewConnectionInternal(db);
        }

        protected virtual SqlDatabaseConnection CreateConnection()
        {
            var databaseLocation = this.DatabaseLocation;
            InternalLog.Trace("Open database: {0}", databaseLocation);
            return new SqlDatabaseConnection(databaseLocation, StoreDateTimeAsTicks);
        }

        #region ============ Database path/size calculation ============

        public int DatabaseVersion
        {
            get { return _databaseVersion; }

            protected set
            {
                // Versions below 1 are refused because 0 means "no version stored" in the upgrade
                // check.
                if (value < 1)
                {
                    throw new ArgumentOutOfRangeException("DatabaseVersion", "DatabaseVersion should be at least 1");
                }
                _databaseVersion = value;
            }
        }

        public string SchemaKey { get; protected set; }

        public string DatabaseFileName { get; protected set; }

        public string DatabaseAssetFileName { get; protected set; }

        /// <summary>
        /// DatabaseManager turns this into a full path and shares one connection among all
        /// initializers that resolve to the same file.
        /// </summary>
        public virtual string DatabaseLocation
        {
            get
            {
                var documentsPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments);
                return Path.Combine(documentsPath, DatabaseFileName);
            }
        }

        /// <summary>
        /// Copies the database file to the root of external storage, overwriting any file of that
        /// name, and does nothing when the database file does not exist yet. For example,
        /// CopyToSdCard("backup.db") writes backup.db there, while a call with no argument reuses
        /// DatabaseFileName.
        /// </summary>
        public void CopyToSdCard(string targetFileName = null)
        {
            var sourceLocation = this.DatabaseLocation;
            if (File.Exists(sourceLocation))
            {
                var sdPath = global::Android.OS.Environment.ExternalStorageDirectory.AbsolutePath;
                var targetLocation = Path.Combine(sdPath, targetFileName ?? DatabaseFileName);
                File.Copy(sourceLocation, targetLocation, true);
            }
        }

        #endregion

        #region ============ Database creation ============

        private void InitializeAutoVacuumMode(DatabaseConnection db)
        {
            // So, SQLite databases only becomes smaller if the file is recreated.
            // Since we don't use recreate much, the size increases.
            // Solve this by setting autovacume mode to INCREMENTAL or FULL.
            // https://sqlite.org/pragma.html#pragma_page_size

            try
            {
                // SQLite uses 0 for none, 1 for full and 2 for incremental; a value outside the
                // three cases leaves the mode untouched.
                switch (AutoVacuumMode)
                {
                    case AutoVacuumModes.None:
                        db.SetAutoVacuumToNone();
                        break;

                    case AutoVacuumModes.Incremental:
                        db.SetAutoVacuumToIncremental();
                        break;

                    case AutoVacuumModes.Full:
                        db.SetAutoVacuumToFull();
                        break;
                }
            }
            catch (Exception ex)
            {
                // A failure only logs a warning, so opening continues with whatever mode the file
                // already has.
                InternalLog.WarnException(ex,
                    "Error updating autovacuum mode. Was the database already initialized?");
            }
        }
        
        /// <summary>
        /// Reads the stored version for this SchemaKey, runs the upgrade from the old one, then
        /// writes the new version. A missing row counts as version 0.
        /// </summary>
        private void InitializeNewConnectionInternal(ISQDatabase db)
        {
            // Creates the key-value settings table when it is missing, so the lookup below also
            // works on a fresh file.
            db.CreateTable<CommonDatabaseSettings>();
            
            // For example, SchemaKey "orders" gives "orders.vdb.version", so several initializers
            // sharing one file track their versions separately.
            var dbVersionEntryKey = string.Format("{0}.{1}", SchemaKey, DbVersionKey);
            var settings = db.Sync.FindByPrimaryKey<CommonDatabaseSettings>(dbVersionEntryKey);
            if (settings == null)
            {
                settings = new CommonDatabaseSettings { Key = dbVersionEntryKey, Value = DatabaseVersion.ToString() };
                InternalLog.Trace("Upgrade database schema from version {0} to {1}", 0, DatabaseVersion);
                this.UpgradeDatabaseSchema(db, 0);
                // The version row is stored through a background task, and only once the upgrade
                // returned, so an upgrade that throws runs again on the next open.
                db.InsertAsync(settings);
            }
            else
            {
                int existingVersion = 0;
                // A stored value that is not an integer is treated as 0, which runs every upgrade
                // step again.
                if (!int.TryParse(settings.Value, out existingVersion)) {
                    existingVersion = 0;
                }

                // Only inequality is tested. A stored 3 with DatabaseVersion 5 calls
                // UpgradeDatabaseSchema(db, 3) and then stores "5"; a stored 7 with version 5 also
                // calls it, passing 7.
                if (existingVersion != DatabaseVersion) {
                    settings.Value = DatabaseVersion.ToString();
                    InternalLog.Trace("Upgrade database schema from version {0} to {1}", existingVersion, DatabaseVersion);
                    this.UpgradeDatabaseSchema(db, existingVersion);
                    db.UpdateAsync(settings);
                }
            }
        }

        /// <summary>
        /// Receives the version found in the file (0 for a new or unversioned one) and must bring
        /// the schema up to DatabaseVersion.
        /// </summary>
        protected abstract void UpgradeDatabaseSchema(ISQDatabase db, int oldVersion);

        /// <summary>
        /// This hook runs on every open and on every reuse of a shared connection, always before
        /// the version check.
        /// </summary>
        protected virtual void InitializeNewConnection(ISQDatabase db)
        {
        }

        protected void InitDatabaseConnection()
        {
            var log = InternalLog;
            var databaseLocation = this.DatabaseLocation;
            var databaseFile = new FileInfo(this.DatabaseLocation);

            log.Trace("Initializing database connection");

            // If an empty file does not exist, we cannot share it between connections, so remove the empty file
            // and let the database recreate the file with the correct schema
            // FileInfo caches its state, so it is refreshed after the delete for the check below.
            if (databaseFile.Exists && databaseFile.Length == 0)
            {
                databaseFile.Delete();
                databaseFile.Refresh();
            }

            if (!databaseFile.Exists)
            {
                // Copy the prepared database Asset if available
                if (DatabaseAssetFileName != null && DatabaseAssetFileName.Length > 0)
                {
                    log.Trace("Database is missing. Attempt to initialize from assets");
                    // The asset is opened in streaming mode. A name ending in ".gz", such as
                    // "seed.db.gz", is decompressed while it is copied; any other name is copied
                    // byte for byte.
                    using (var dbAssetStream = global::Android.App.Application.Context.Assets.Open(this.DatabaseAssetFileName, Android.Content.Res.Access.Streaming))
                    {
                        if (dbAssetStream != null)
                        {
                            Stream src = dbAssetStream;
                            if (DatabaseAssetFileName.EndsWith(".gz"))
                            {
                                src = new GZipStream(dbAssetStream, CompressionMode.Decompress);
                            }

                            using (var fileStream = File.Open(databaseLocation, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite))
                            {
                                src.CopyTo(fileStream);
                                fileStream.Flush();
                                fileStream.Close();
                                src.Close();
                            }

                            // Refresh is needed so that Length reports the size of the copied file
                            // instead of the cached missing state.
                            databaseFile.Refresh();
                            log.Trace("Database copied from assets ... Size: {0}", databaseFile.Length);
                        }
                        else
                        {
                            log.Warn("Database asset missing");
                        }
                    }
                }
                else
                {
                    log.Trace("Database is missing and no asset is provided");
                }
            }
            else log.Trace("Database already exists ... Size: {0}", databaseFile.Length);
        }
        #endregion
    }

    /// <summary>
    /// Holds key-value rows shared by every schema in the file; because the key is the primary key,
    /// each SchemaKey has at most one version row.
    /// </summary>
    [Table("_zenberex_mobile_v2_dbsettings_")]
    class CommonDatabaseSettings
    {
        [PrimaryKey, Column("key")]
        public string Key { get; set; }

        [Column("value")]
        public string Value { get; set; }
    }
}
