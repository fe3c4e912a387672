namespace Zenberex.Mobile.Data.Db
{
    /// <summary>
    /// Default is an alias for Incremental, not a separate mode.
    /// </summary>
    public enum AutoVacuumModes
    {
        None,
        Full,
        Incremental,
        Default = Incremental
    }

    /// <summary>
    /// Implementations must give a stable DatabaseLocation, since the manager uses it to share open
    /// connections.
    /// </summary>
    public interface IDatabaseInitializer
    {
        /// <summary>
        ///     Gets the schema key, used to keep track of the database version
        /// </summary>
        string SchemaKey { get; }

        /// <summary>
        ///     Gets the file name of the database.
        /// </summary>
        string DatabaseFileName { get; }

        /// <summary>
        ///     Gets the complete database location, e.g.: "Documents/Database.db"
        /// </summary>
        string DatabaseLocation { get; }

        /// <summary>
        ///     Opens the database and runs <see cref="InitializeDatabase"/>
        /// </summary>
        ISQDatabase OpenDatabase();

        /// <summary>
        ///     Initialize a database connection
        /// </summary>
        void InitializeDatabase(ISQDatabase db);
    }
}
