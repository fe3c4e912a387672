using System;

namespace Zenberex.Mobile.Data.Db
{
    /// <summary>
    /// Names and file paths are cached for the life of the process; there is no way to close or
    /// remove a database.
    /// </summary>
    public interface IDatabaseManager
    {
        /// <summary>
        /// Gets an opened database, based on the name, which was registered with <see cref="RegisterDatabase"/>.
        /// The database is opened with the registered initializer,
        /// if the database was not already opened.
        /// </summary>
        /// <param name="name">Name of a previously registered database in <see cref="DatabaseManager"/></param>
        /// <returns>An opened database connection</returns>
        ISQDatabase GetDatabase(string name);

        /// <summary>
        /// Gets an opened database.
        /// If the database is already opened, then the provided initializer is ignored.
        /// If the database is not opened, then it is opened and run through the provided initializer.
        /// </summary>
        /// <param name="name">Internal name of the database defining a unique entry </param>
        /// <param name="createIfNotRegistered">initializer for the database. The initializer defines version, schema, database location etc.</param>
        /// <returns>An opened database connection</returns>
        ISQDatabase GetDatabase(string name, IDatabaseInitializer createIfNotRegistered);

        /// <summary>
        /// Gets an opened database.
        /// If the database is already opened, then the provided initializer is ignored.
        /// If the database is not opened, then it is opened and run through the provided initializer.
        /// </summary>
        /// <param name="name">Internal name of the database defining a unique entry </param>
        /// <param name="createIfNotRegistered">initializer for the database. The initializer defines version, schema, database location etc.</param>
        /// <returns>An opened database connection</returns>
        ISQDatabase GetDatabase(string name, Lazy<IDatabaseInitializer> createIfNotRegistered);

        /// <summary>
        /// Returns a value indicating if a given database name is registered in this database manager.
        /// A database is registered using <see cref="RegisterDatabase"/>
        /// </summary>
        /// <param name="name">The database name to check</param>
        /// <returns>True if a database with the provided name is registered</returns>
        bool IsDatabaseRegistered(string name);

        /// <summary>
        /// Registers a database in this database manager.
        /// </summary>
        /// <param name="name">The database name, used for retrieving the database later with <see cref="GetDatabase"/></param>
        /// <param name="create">The database initializer used to configure the database</param>
        void RegisterDatabase(string name, IDatabaseInitializer create);
    }
}
