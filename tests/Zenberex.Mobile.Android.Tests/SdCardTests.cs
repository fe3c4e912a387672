/*
 * Writes a row, points the stub's external storage at a temp folder through EXTERNAL_STORAGE,
 * copies the database there and reads the row back from the copy.
 */
using System;
using System.IO;
using System.Linq;
using SQLite;
using Xunit;

namespace Zenberex.Mobile.Tests
{
    public class SdCardTests : TempFolderTest
    {
        [Fact]
        public void CopyToSdCardCopiesTheDatabaseToExternalStorage()
        {
            var sdCard = Path.Combine(folder, "sdcard");
            Directory.CreateDirectory(sdCard);
            var initializer = new TestInitializer(folder);
            Open(initializer).Sync.Insert(new Item { Name = "copied" });

            Environment.SetEnvironmentVariable("EXTERNAL_STORAGE", sdCard);
            try {
                initializer.CopyToSdCard();
            } finally {
                // Clearing the variable in finally sends later tests back to the temp-folder
                // default.
                Environment.SetEnvironmentVariable("EXTERNAL_STORAGE", null);
            }

            using (var copy = new SQLiteConnection(Path.Combine(sdCard, "test.db"))) {
                Assert.Equal("copied", copy.Table<Item>().Single().Name);
            }
        }
    }
}
