/*
 * Hands out one ISQDatabase per registered name while sharing one connection among all names whose
 * initializers point at the same file. A lookup first checks the by-name cache. On a miss it
 * resolves the initializer and uses its normalized file path to either reuse an open connection or
 * open a new one. Both caches are filled only on that miss path. All reads and writes of the
 * dictionaries happen under one lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Zenberex.Mobile.Logging;

namespace Zenberex.Mobile.Data.Db
{
    /// <summary>
    /// The database manager. Application should register a <see cref="IDatabaseInitializer"/> for each sql database they 
    /// operates on. The databases are organized in schemes. Each schema can have different versions for migration.
    /// 
    /// Multiple schemes can be using the same database file. 
    /// </summary>
    public class DatabaseManager : IDatabaseManager
    {
        public const string Version = "1.00";

        /// <summary>
        /// Singleton instance of this manager
        /// </summary>
        /// <value>The instance.</value>
        public static IDatabaseManager Instance => _instance;

        private static readonly DatabaseManager _instance= new DatabaseManager();

        private readonly ILogger Log = LogManager.GetCurrentClassLogger<DatabaseManager>();

        private readonly IDictionary<string, ISQDatabase> instances = new Dictionary<string, ISQDatabase>();
        private readonly IDictionary<string, ISQDatabase> instancesByPath = new Dictionary<string, ISQDatabase>();
        private readonly IDictionary<string, IDatabaseInitializer> generators = new Dictionary<string, IDatabaseInitializer>();

        public DatabaseManager()
        {
        }

        public ISQDatabase GetDatabase(string name, IDatabaseInitializer createIfNotRegistered)
        {
            return GetDatabase(name, new Lazy<IDatabaseInitializer>(()=> createIfNotRegistered));
        }

        public ISQDatabase GetDatabase(string name, Lazy<IDatabaseInitializer> createIfNotRegistered)
        {
            Log.Trace("Get database with initializer: {0}", name);
            // The lock is the static singleton, so every manager object, including ones built with
            // the public constructor, shares it. The lazy initializer is evaluated inside the
            // lock.
            lock (Instance)
            {
                if (instances.ContainsKey(name))
                {
                    return instances[name];
                }
                // If resolving the initializer or opening the database throws, no entry is stored
                // and the next call tries again.
                var db = instances[name] = GetDatabaseForNewInitializer(name, createIfNotRegistered.Value);
                return db;
            }
        }

        public ISQDatabase GetDatabase(string name)
        {
            // The unregistered-name exception is raised only on a cache miss, because the lazy
            // value is read only then.
            return GetDatabase(name, new Lazy<IDatabaseInitializer>(() =>
            {
                if (!generators.ContainsKey(name))
                {
                    throw new ArgumentOutOfRangeException("name", "No generator registered for database: " + name);
                }
                return generators[name];
            }));

        }

        private ISQDatabase GetDatabaseForNewInitializer(string name, IDatabaseInitializer initializer)
        {
            ISQDatabase db = null;
			// FullName resolves relative segments, so two initializers that spell the same file
			// differently map to one key.
			var databaseFullPath = new FileInfo(initializer.DatabaseLocation).FullName;
            
			if (instancesByPath.ContainsKey(databaseFullPath))
			{
				Log.Trace("Database is already open, running initializer: {0}", name);
				// database already open
				db = instancesByPath[databaseFullPath];
				// A second schema on a shared file runs only its own version check and upgrade.
				// The asset copy and auto-vacuum setup in OpenDatabase are skipped.
				initializer.InitializeDatabase(db);
			}
			else
			{
				Log.Trace("Opening a new database connection for: {0}. File: {1}", name, databaseFullPath);
				db = initializer.OpenDatabase();
				instancesByPath[databaseFullPath] = db;
			}

            return db;
        }

        public bool IsDatabaseRegistered(string name)
        {
            lock (Instance)
            {
                return generators.ContainsKey(name);
            }
        }

        public void RegisterDatabase(string name, IDatabaseInitializer initializer)
        {
            lock (Instance)
            {
                // Registering a name again replaces its initializer, but a database already cached
                // under that name keeps being returned.
                generators[name] = initializer;
            }
        }
    }
}
