using SQLite;
using Zenberex.Mobile.Data.Db;

/// <summary>
/// The examples' one table, with the initializer that creates it; both stacks build this file.
/// </summary>
public class Word
{
    [PrimaryKey, AutoIncrement]
    public int Id { get; set; }
    public string Text { get; set; }
}

class WordsInitializer : AbstractDatabaseInitializer
{
    public WordsInitializer()
    {
        DatabaseFileName = "example.db";
        SchemaKey = "example";
    }

    protected override void UpgradeDatabaseSchema(ISQDatabase db, int oldVersion)
    {
        db.CreateTable<Word>();
    }
}
