using System;
using System.IO;
using System.IO.Compression;
using SQLite;
using Zenberex.Mobile.Logging;

namespace Zenberex.Mobile.Data.Db
{
    public enum AutoVacuumModes
    {
        /// <summary>
        /// 0 means autovacumm is disabled
        /// </summary>
        None = 0,
        /// <summary>
        /// 1 means that autovacumm is on, but fully.
        /// </summary>
        Full = 1,
        /// <summary>
        /// 2 means that autovacumm is on, but only incremental. You must the run PRAGMA incremental_vacuum(N); 
        /// in your program occasionally to do the vacuum.
        /// </summary>
        Incremental = 2,
        /// <summary>
        /// The default value
        /// </summary>
        Default = Incremental
    }

	/// <summary>
	/// Lifecycle per open: prepare the file, open a connection, set the vacuum mode, run the
	/// subclass hook, then check the stored schema version and upgrade if it differs.
	/// </summary>
	public abstract class AbstractDatabaseInitializer : IDatabaseInitializer
	{
        protected AutoVacuumModes AutoVacuumMode { get; set; }
		protected bool StoreDateTimeAsTicks { get; set; }
		private int _databaseVersion = 1;
		
		/// <summary>
		/// Fetched on every access rather than cached, so each call asks the log manager again.
		/// </summary>
		protected ILogger InternalLog
		{
			get
			{
				return LogManager.GetCurrentClassLogger (this);
			}
		}
		
		/// <summary>
		/// Combined with SchemaKey, e.g. "default.vdb.version", so several schemas sharing one file
		/// each keep their own version row.
		/// </summary>
		private const string DbVersionKey = "vdb.version";
		
		/// <summary>
		/// The database version. Always starts at 1; with version 1 being the inital database schema at the version this instance was coded.
		/// Should always be increased when calling UpgradeDatabaseSchema, NEVER decreased.
		/// </summary>
		/// <value>The database version.</value>
		public int DatabaseVersion {
			get {
				return _databaseVersion;
			}
			protected set {
				// Zero is reserved to mean "no stored version", which triggers a full create
				// through UpgradeDatabaseSchema(db, 0).
				if (value < 1) {
					throw new ArgumentOutOfRangeException(nameof(DatabaseVersion), $"{nameof(DatabaseVersion)} should be at least 1");
				}
				_databaseVersion = value;
			}
		}

		public string SchemaKey { get; protected set; }
		public string DatabaseFileName { get; protected set; }
		public string DatabaseAssetFileName { get; protected set; }

		public AbstractDatabaseInitializer()
		{
			AutoVacuumMode = AutoVacuumModes.Incremental;
			SchemaKey = "default";
			DatabaseVersion = 1;
			StoreDateTimeAsTicks = false;
			DatabaseFileName = "database.db";
			DatabaseAssetFileName = null;
		}

		/// <summary>
		/// Resolves to the Library folder beside Documents, e.g.
		/// ".../Documents/../Library/database.db"; the ".." stays in the path, so callers that
		/// compare locations must normalise it first.
		/// </summary>
		public virtual string DatabaseLocation
		{
			get { 
				var docFolder = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);

				var libFolder = Path.Combine(docFolder, "../Library/");

				return Path.Combine(libFolder, DatabaseFileName);
			}
		}

		public virtual ISQDatabase OpenDatabase()
		{
			InitDatabaseConnection();
			var connection = CreateConnection();
			var db = new DatabaseConnection(connection);
			try
			{
				InitializeAutoVacuumMode(db);
				InitializeDatabase(db);
			}
			catch
			{
				// A failed open releases its file before the exception goes on.
				connection.Dispose();
				throw;
			}
			return db;
		}

		/// <summary>
		/// Runs on every connection that reaches this schema, including a connection another schema
		/// already opened on the same file.
		/// </summary>
		public void InitializeDatabase(ISQDatabase db)
		{
			InitializeNewConnection(db);
			InitializeNewConnectionInternal(db);
		}

		protected virtual SqlDatabaseConnection CreateConnection()
		{
			var dbName = DatabaseLocation;
			InternalLog.Trace("Open database: {0}", dbName);
			return new SqlDatabaseConnection(dbName, StoreDateTimeAsTicks);
		}

		private void InitializeAutoVacuumMode(DatabaseConnection db)
		{
			try
			{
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
			catch (Exception e)
			{ // we don't want the app to crash, so log any exceptions and continue.
				InternalLog.WarnException(e, "Error updating autovacuum mode. Was the database already initialized?");
			}
		}

		/// <summary>
		/// The settings table is created first so the version lookup cannot fail on a new file. A
		/// stored value that does not parse counts as version 0, which forces a full upgrade.
		/// </summary>
		private void InitializeNewConnectionInternal(ISQDatabase db)
		{
			db.CreateTable<CommonDatabaseSettings>();
			var schemaDbVersionKey = string.Format("{0}.{1}", SchemaKey, DbVersionKey);
			var dbSetting = db.Sync.FindByPrimaryKey<CommonDatabaseSettings>(schemaDbVersionKey);

			if (dbSetting == null)
			{ // If no database setting; then the database is new; setup all tables and initialize settings.
				dbSetting = new CommonDatabaseSettings
				{
					Key = schemaDbVersionKey,
					Value = DatabaseVersion.ToString()
				};
				InternalLog.Trace("Upgrade database schema from version {0} to {1}", 0, DatabaseVersion);
				// Make sure everything is OK. So upgrade (from 0 => DatabaseVersion).
				this.UpgradeDatabaseSchema(db, 0);

				// The version row is written only once the upgrade returned, so an upgrade that
				// throws runs again on the next open. The insert runs asynchronously and is not
				// awaited.
				db.InsertAsync(dbSetting);
			}
			else
			{
				int currentVersion;
				if (!int.TryParse(dbSetting.Value, out currentVersion))
				{
					currentVersion = 0;
				}
				// Any difference triggers an upgrade, even when the stored version is higher than
				// DatabaseVersion; subclasses get the old number and must handle that case
				// themselves.
				if (currentVersion != DatabaseVersion)
				{
					dbSetting.Value = DatabaseVersion.ToString();
                        
					InternalLog.Trace("Upgrade database schema from version {0} to {1}", currentVersion, DatabaseVersion);
					// We got ourself a database with current version; upgrade!
					this.UpgradeDatabaseSchema(db, currentVersion);

					// As above, the new version is stored only after the upgrade; this update is
					// also not awaited.
					db.UpdateAsync(dbSetting);
				}
			}
		}

		/// <summary>
		/// Method to do upgrades of the database. Each database inheriting can check if database
		/// is new or old; and if current schema matches the schema this class was build on.
		/// Schema can be created or upgraded.
		/// </summary>
		/// <param name="db">The database in question</param>
		/// <param name="oldVersion">The last stored version. The new version is stored in the property {@link #DatabaseVersion}</param>
		protected abstract void UpgradeDatabaseSchema(ISQDatabase db, int oldVersion);

		/// <summary>
		/// Called everytime a new database connection is created.
		/// </summary>
		/// <param name="db">The database in question</param>
		protected virtual void InitializeNewConnection(ISQDatabase db)
		{
		
		}

		/// <summary>
		/// Deletes a zero-byte file, which can be left behind by an interrupted create, so it is
		/// treated as missing and may be seeded from the asset.
		/// </summary>
		protected void InitDatabaseConnection()
		{
			ILogger logger = InternalLog;
			string fileName = DatabaseLocation;
			FileInfo fileInfo = new FileInfo(DatabaseLocation);

			logger.Trace("Initializing database connection");

			if (fileInfo.Exists && fileInfo.Length == 0)
			{
				// Clear file if database is 0 bytes; the refresh drops FileInfo's cached state.
				fileInfo.Delete();
				fileInfo.Refresh();
			}
			
			if (!fileInfo.Exists)
			{
				if (DatabaseAssetFileName != null && DatabaseAssetFileName.Length > 0)
				{
                    // If database doesn't exists and the bundle contains one, copy it.
                    logger.Trace("Database is missing. Attempt to initialize from assets");

                    // The asset is read from the app's bundle, the application's base folder; a
                    // missing asset leaves input null, so only the warning below runs.
                    var assetPath = Path.Combine(AppContext.BaseDirectory, DatabaseAssetFileName);
                    Stream input = File.Exists(assetPath) ? File.OpenRead(assetPath) : null;
                    if (input == null)
                    {
                        // asset missing
                        logger.Warn("Database asset missing");
                        return;
                    }
                    using (input)
                    {
                        Stream source = input;
                        GZipStream gzipStream = null;
                        // An asset name ending in ".gz" is decompressed while it is copied; any
                        // other asset is copied byte for byte.
                        if (DatabaseAssetFileName.EndsWith(".gz"))
                        {
                            source = gzipStream = new GZipStream(input, CompressionMode.Decompress);
                        }
                        try
                        {
                            using (FileStream output = File.Open(fileName, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite))
                            {
                                source.CopyTo(output);
                                output.Flush();
                                output.Close();
                                source.Close();
                            }
                            // Refresh updates the cached FileInfo so the size logged below is the
                            // size of the copied file.
                            fileInfo.Refresh();
                        }
                        finally
                        {
                            if (gzipStream != null)
                            {
                                gzipStream.Dispose();
                            }
                        }
                        logger.Trace("Database copied from assets ... Size: {0}", fileInfo.Length);
                    }
				}
				else
				{
					logger.Trace("Database is missing and no asset is provided");
				}
			}
			else
			{
				logger.Trace("Database already exists ... Size: {0}", fileInfo.Length);
			}
		}
	}

    /// <summary>
    /// One table holds the settings for every schema in the file, keyed as
    /// "&lt;schema&gt;.vdb.version".
    /// </summary>
    [Table("_zenberex_mobile_v2_dbsettings_")]
	internal class CommonDatabaseSettings
	{
		[PrimaryKey, Column("key")]
		public string Key { get; set; }

		[Column("value")]
		public string Value { get; set; }
	}
}
