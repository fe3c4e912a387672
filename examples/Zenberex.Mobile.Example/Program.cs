/*
 * Runs each command-line argument through the words database and both caches. The word becomes a
 * row, UTF-8 bytes in a disk cache and a JSON-serialized Word in the database cache, both kept an
 * hour, and each cache is read straight back and printed as a hit or a miss. Logging at Info goes
 * to a file in the cache folder and to the console, and the appenders are cleared before the log
 * path is printed.
 */
using System;
using System.IO;
using System.Text;
using Zenberex.Mobile.Cache;
using Zenberex.Mobile.Cache.Storage;
using Zenberex.Mobile.Data.Db;
using Zenberex.Mobile.Logging;
using Zenberex.Mobile.Logging.Appenders;

static class Program
{
    static int Main(string[] args)
    {
        if (args.Length == 0) {
            Console.Error.WriteLine("usage: dotnet run --project examples/Zenberex.Mobile.Example -- word1 word2 ...");
            return 1;
        }
        // The host's part: a phone's app sandbox has Documents and Library.
        foreach (var folder in new[] { "Documents", "Library" })
            Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), folder));

        // Locations.CacheFolder is the Library folder, which is why the loop above creates it
        // before any file goes there.
        var logFile = new FileInfo(Path.Combine(Locations.CacheFolder, "example.log"));
        LogManager.Instance.SetConfiguration(LogLevel.Info, new FileAppender(logFile), new DebugConsoleAppender());
        LogManager.GetCurrentClassLogger(typeof(Program)).Info("Storing {0} words", args.Length);

        DatabaseManager.Instance.RegisterDatabase("words", new WordsInitializer());
        // Without an initializer, GetDatabase only finds registered names, so the registration
        // above must come first.
        var db = DatabaseManager.Instance.GetDatabase("words").Sync;
        var disk = new DiskCache(new DirectoryInfo(DiskCache.GetDefaultCacheFolderPath("example")));
        var database = new DatabaseCache();
        foreach (var word in args) {
            db.Insert(new Word { Text = word });
            disk.Store(word, Encoding.UTF8.GetBytes(word), TimeSpan.FromHours(1));
            database.StoreObject(word, new Word { Text = word }, TimeSpan.FromHours(1));
            var bytes = disk.Read(word);
            var cached = database.ReadObject<Word>(word);
            Console.WriteLine("disk cache: {0} -> {1}", word, bytes == null ? "(miss)" : Encoding.UTF8.GetString(bytes));
            Console.WriteLine("database cache: {0} -> {1}", word, cached == null ? "(miss)" : cached.Text);
        }
        foreach (var row in db.All<Word>())
            Console.WriteLine("row {0}: {1}", row.Id, row.Text);

        LogManager.Instance.ClearAppenders();
        Console.WriteLine("log: {0}", logFile.FullName);
        return 0;
    }
}
