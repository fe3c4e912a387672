/*
 * Keeps one open database per name and one connection per file, inside a process-wide singleton.
 * GetDatabase looks the name up first. On a miss it takes an initializer, either the one passed in
 * or the one stored by RegisterDatabase, and either opens the file or runs that initializer on an
 * open connection to the same full path. All dictionaries are guarded by a lock on the singleton.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Zenberex.Mobile.Logging;

namespace Zenberex.Mobile.Data.Db
{
    public class DatabaseManager : IDatabaseManager
    {
        public const string Version = "1.00";

        private readonly ILogger Log = LogManager.GetCurrentClassLogger<DatabaseManager>();
        /// <summary>
        /// Several names can map to the same database object when their initializers resolve to one
        /// file.
        /// </summary>
        private readonly IDictionary<string, ISQDatabase> instances = new Dictionary<string, ISQDatabase>();
        private readonly IDictionary<string, ISQDatabase> instancesByPath = new Dictionary<string, ISQDatabase>();
        private readonly IDictionary<string, IDatabaseInitializer> generators = new Dictionary<string, IDatabaseInitializer>();

        public static IDatabaseManager Instance { get { return _instance; } }
        private static readonly DatabaseManager _instance = new DatabaseManager();

        public ISQDatabase GetDatabase(string name, IDatabaseInitializer createIfNotRegistered)
        {
            return this.GetDatabase(name, new Lazy<IDatabaseInitializer>(() => createIfNotRegistered));
        }

        public ISQDatabase GetDatabase(string name, Lazy<IDatabaseInitializer> createIfNotRegistered)
        {
            Log.Trace("Get database with initializer: {0}", name);

            // The lock is held while a file is opened and upgraded, so concurrent first requests
            // wait and the same name is never opened twice.
            lock (_instance)
            {
                if (instances.ContainsKey(name))
                {
                    // Key found, ignore the createIfNotRegistered
                    return instances[name];
                }

                // key missing, create entry based on current initializer
                var database = this.instances[name] = this.GetDatabaseForNewInitializer(name, createIfNotRegistered.Value);
                return database;
            }
        }

        public ISQDatabase GetDatabase(string name)
        {
            // This lookup runs only when the name has no cached database. A name first opened
            // through the initializer overload therefore works here without registration, while an
            // unregistered, unopened name throws.
            var createIfNotRegistered = new Lazy<IDatabaseInitializer>(() =>
            {
                if (!generators.ContainsKey(name))
                {
                    throw new ArgumentOutOfRangeException("name", "No generator registered for database: " + name);
                }
                return generators[name];
            });
            return this.GetDatabase(name, createIfNotRegistered);
        }

        private ISQDatabase GetDatabaseForNewInitializer(string name, IDatabaseInitializer initializer)
        {
            ISQDatabase instance = null;
            // FullName normalizes the path, so "a/../x.db" and "x.db" resolved against the same
            // folder count as one file.
            var databasePath = new FileInfo(initializer.DatabaseLocation).FullName;
            if (instancesByPath.ContainsKey(databasePath))
            {
                Log.Trace("Database is already open, running initializer: {0}", name);
                instance = instancesByPath[databasePath];

                // This initializer gets its hook and version check under its own SchemaKey, but
                // not the file preparation or auto-vacuum steps of OpenDatabase.
                initializer.InitializeDatabase(instance);
            }
            else
            {
                Log.Trace("Opening a new database connection for: {0}. File: {1}", name, databasePath);
                instance = initializer.OpenDatabase();
                instancesByPath[databasePath] = instance;
            }
            return instance;
        }

        public bool IsDatabaseRegistered(string name)
        {
            lock (_instance)
            {
                return generators.ContainsKey(name);
            }
        }

        public void RegisterDatabase(string name, IDatabaseInitializer initializer)
        {
            lock (_instance)
            {
                generators[name] = initializer;
            }
        }
    }
}
