using System;
using System.IO;
using ralvaTra.Server.DbVersionHelper;
using Xunit;

namespace ralvaTra.Signum.Server.Tests
{
    public class DbVersionHelperTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetDirectoryName(typeof(DbVersionHelper).Assembly.Location), "Databases", "PicoDB");

        public DbVersionHelperTests()
        {
            foreach (var name in new[] { "Version 2.10", "Version 3.0", "Version 2.9", "Tools" })
                Directory.CreateDirectory(Path.Combine(_folder, name));
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// The script versions beside the server are its version folders, ordered by number (2.9 before 2.10).
        /// </summary>
        [Fact]
        public void VersionListIsTheVersionFoldersInNumericOrder()
        {
            Assert.Equal(new[] { "Version 2.9", "Version 2.10", "Version 3.0" }, DbVersionHelper.RefreshVersionList(DatabaseType.PicoDB));
        }

        /// <summary>
        /// A target version with no scripts is refused before the database is touched.
        /// </summary>
        [Fact]
        public void UpgradeToAVersionWithoutScriptsIsRefused()
        {
            Assert.Throws<ArgumentException>(() => DbVersionHelper.UpgradeDbRevision("Config", false, "", "Version 4.0", 0, null, null,
                "127.0.0.1", DatabaseType.PicoDB));
        }
    }
}
