/*
 * Subclass of sqlite-net's SQLiteConnection that only forwards the path and the DateTime storage
 * flag.
 */
using SQLite;

namespace Zenberex.Mobile.Data.Db
{
    public class SqlDatabaseConnection : SQLiteConnection
    {
        public SqlDatabaseConnection(string databasePath, bool storeDateTimeAsTicks = false)
            : base(databasePath, storeDateTimeAsTicks)
        {
        }
    }
}
