/*
 * Tests that VersionManager keeps versions in a file under a temporary data folder, and starts
 * empty when that file can't be used. The static constructor points XDG_DATA_HOME at the folder
 * before any test runs. LoadFresh builds a separate instance, so each reload reads the file again.
 */
using System;
using System.IO;
using System.Reflection;
using Xunit;
using ZalroNex.Managers;

namespace ZalroNex.Tests
{
    public class VersionManagerTests
    {
        private static readonly string DataRoot = Path.Combine(Path.GetTempPath(), "zalronex-tests-" + Guid.NewGuid());
        private static readonly string FilePath = Path.Combine(DataRoot, "ZalroNex", "Data", "versions.bin");

        static VersionManagerTests()
        {
            // Local app data on Linux, which must exist; set before VersionManager is first used,
            // so the user's data is never touched.
            Directory.CreateDirectory(DataRoot);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", DataRoot);
        }

        private static VersionManager LoadFresh()
        {
            // The non-public constructor gives a new instance that reads the file anew, unlike the
            // shared Instance.
            return (VersionManager)Activator.CreateInstance(typeof(VersionManager), nonPublic: true)!;
        }

        [Fact]
        public void SetVersionIsKeptInTheFileAndUnknownEntriesGiveEmpty()
        {
            VersionManager.Instance.SetVersion("survival", "mods", "2.1.0");

            var reloaded = LoadFresh();
            Assert.True(File.Exists(FilePath));
            Assert.Equal("2.1.0", reloaded.GetVersion("survival", "mods"));
            Assert.Equal(string.Empty, reloaded.GetVersion("survival", "config"));
            Assert.Equal(string.Empty, reloaded.GetVersion("unknown", "mods"));
        }

        [Fact]
        public void UnreadableOrNullFileLoadsEmptyAndIsRewrittenBySetVersion()
        {
            var encrypt = typeof(VersionManager).GetMethod("Encrypt", BindingFlags.NonPublic | BindingFlags.Instance)!;
            // Runs the manager's own private Encrypt on the text null, so the file is readable but
            // holds no entries.
            var nullFile = (byte[])encrypt.Invoke(LoadFresh(), new object[] { "null" })!;

            foreach (var badFile in new[] { new byte[] { 1, 2, 3, 4, 5 }, nullFile })
            {
                // Stores a real entry first, so the empty result below comes from the bad file and
                // not from an empty store.
                LoadFresh().SetVersion("old", "mods", "1.0.0");
                File.WriteAllBytes(FilePath, badFile);

                var store = LoadFresh();
                Assert.Equal(string.Empty, store.GetVersion("old", "mods"));

                store.SetVersion("new", "config", "3.0.0");
                var reloaded = LoadFresh();
                Assert.Equal("3.0.0", reloaded.GetVersion("new", "config"));
                // SetVersion rewrote the whole file from the emptied store, so the old entry stays
                // gone.
                Assert.Equal(string.Empty, reloaded.GetVersion("old", "mods"));
            }
        }
    }
}
