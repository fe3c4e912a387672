/*
 * Opens a SQLite connection at a path with an optional ticks-based DateTime storage.
 */
using SQLite;

namespace Zenberex.Mobile.Data.Db 
{
	public class SqlDatabaseConnection : SQLiteConnection
    {
		public SqlDatabaseConnection(string databasePath, bool storeDateTimeAsTicks = false) : base(databasePath, storeDateTimeAsTicks)
		{
			
		}
	}
}
