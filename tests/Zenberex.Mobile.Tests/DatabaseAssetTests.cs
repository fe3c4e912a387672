/*
 * Tests that a database opened with an absent asset file still opens, and opens empty.
 */
using Xunit;

namespace Zenberex.Mobile.Tests
{
    public class DatabaseAssetTests : TempFolderTest
    {
        [Fact]
        public void MissingAssetLeavesANewEmptyDatabase()
        {
            var initializer = new TestInitializer(folder) { Asset = "missing.db" };

            Assert.Empty(Open(initializer).Sync.All<Item>());
            // Expects exactly one recorded upgrade, whose value is zero.
            Assert.Equal(new[] { 0 }, initializer.Upgrades);
        }
    }
}
