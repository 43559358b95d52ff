/*
 * Checks how VideoSyncInfo groups sync points into video files and finds the file before a given
 * time. It also checks that DatabaseSettings.ReloadSettings reads back a settings file written by
 * another instance. The settings test writes the real file under the common application data
 * folder. It therefore saves the previous bytes first and restores or deletes the file afterwards.
 */
using System;
using System.IO;
using System.Linq;
using ralvaTra.Patient.Data;
using ralvaTra.Signum.Server.Data;
using Xunit;

namespace ralvaTra.Signum.Data.Tests
{
    public class VideoSyncPointTests
    {
        private static readonly DateTime Start = new DateTime(2024, 1, 2, 10, 0, 0);

        [Fact]
        public void SyncPointsOfStreamOneStayInOneFileOfThatStream()
        {
            var info = new VideoSyncInfo();

            // The last argument is the stream number; two points with the same file name on stream
            // 1 join into one file whose FENVEZAEnd is the later point's time.
            info.AddSync(Start, TimeSpan.Zero, "cam2.avi", "", 1);
            info.AddSync(Start.AddSeconds(5), TimeSpan.FromSeconds(5), "cam2.avi", "", 1);

            var file = Assert.Single(info.VideoFiles);
            Assert.Equal(1, file.StreamNo);
            Assert.Equal(Start.AddSeconds(5), file.FENVEZAEnd);
        }

        [Fact]
        public void PreviousVideoFileIsTheClipJustBeforeThePosition()
        {
            var info = new VideoSyncInfo();
            // Three 5-minute clips start at 0, 10 and 20 min, each with a sync point at its start
            // and end, so there are gaps between them.
            foreach (var minute in new[] { 0, 10, 20 })
            {
                info.AddSync(Start.AddMinutes(minute), TimeSpan.Zero, "clip" + minute + ".avi", "");
                info.AddSync(Start.AddMinutes(minute + 5), TimeSpan.FromMinutes(5), "clip" + minute + ".avi", "");
            }

            // 18 min lies in the gap after clip10 (10–15 min), so the previous file is clip10, not
            // clip0 or the later clip20.
            Assert.True(info.GetPreviousVideoFile(Start.AddMinutes(18), out var previous));
            Assert.Equal("clip10.avi", previous.VideoFileName);
        }
    }

    public class DatabaseSettingsPasswordTests
    {
        [Fact]
        public void ReloadTakesThePasswordsFromTheFile()
        {
            var path = Path.Combine(CommonPaths.CommonAppData, "Signum.Server.Config.Settings.xml");
            var backup = File.Exists(path) ? File.ReadAllBytes(path) : null;
            try
            {
                var mine = new DatabaseSettings("db1", "Config") { ConfigSQLPassword = "first" };
                mine.SaveSettings();
                // A second instance with the same names overwrites the file, so the reload must
                // replace the password still held in mine.
                new DatabaseSettings("db1", "Config") { ConfigSQLPassword = "second" }.SaveSettings();

                mine.ReloadSettings();

                Assert.Equal("second", mine.ConfigSQLPassword);
            }
            finally
            {
                // Puts the file back as it was, or removes it if the test created it.
                if (backup != null)
                    File.WriteAllBytes(path, backup);
                else
                    File.Delete(path);
            }
        }
    }
}
