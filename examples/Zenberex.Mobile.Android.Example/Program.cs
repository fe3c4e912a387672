/*
 * Stores each command-line argument as a row of the example's words database, prints every row,
 * then copies the database file to external storage and prints where it landed. Logging goes to a
 * file in Documents as well as to the default logcat appender, and that file appender is removed
 * again before exit.
 */
using System;
using System.IO;
using Zenberex.Mobile.Data.Db;
using Zenberex.Mobile.Logging;
using Zenberex.Mobile.Logging.Appenders;

static class Program
{
    static int Main(string[] args)
    {
        if (args.Length == 0) {
            Console.Error.WriteLine("usage: dotnet run --project examples/Zenberex.Mobile.Android.Example -- word1 word2 ...");
            return 1;
        }
        // The host's part: a phone's app sandbox has Documents.
        var documents = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Documents");
        Directory.CreateDirectory(documents);

        // The default logcat appender stays; a log file is added beside it.
        var logFile = new FileInfo(Path.Combine(documents, "android-example.log"));
        LogManager.Instance.AddAppender(new FileAppender(logFile));
        LogManager.GetCurrentClassLogger(typeof(Program)).Info("Storing {0} words", args.Length);

        var initializer = new WordsInitializer();
        // Passing the initializer lets a name that was never registered open, so no
        // RegisterDatabase call comes first.
        var db = DatabaseManager.Instance.GetDatabase("words", initializer).Sync;
        foreach (var word in args)
            db.Insert(new Word { Text = word });
        foreach (var row in db.All<Word>())
            Console.WriteLine("row {0}: {1}", row.Id, row.Text);

        initializer.CopyToSdCard();
        // Only the path is rebuilt here: the external storage folder plus the initializer's file
        // name.
        var copy = Path.Combine(Android.OS.Environment.ExternalStorageDirectory.AbsolutePath, initializer.DatabaseFileName);
        Console.WriteLine("database copied to {0}", copy);

        LogManager.Instance.RemoveAppendersOfType<FileAppender>();
        Console.WriteLine("log: {0}", logFile.FullName);
        return 0;
    }
}
