/*
 * Lets the manager open a file, or set up a schema on an already open connection.
 */
namespace Zenberex.Mobile.Data.Db
{
	public interface IDatabaseInitializer
	{
		string SchemaKey { get; }
		string DatabaseFileName { get; }
		string DatabaseLocation { get; }

		ISQDatabase OpenDatabase();
		void InitializeDatabase(ISQDatabase db);
	}
}
