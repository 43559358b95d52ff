using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ralvaTra.Monitoring.CentralMonitor.ViewModels.Config;
using ralvaTra.Monitoring.CentralMonitor.ViewModels.Settings;
using ralvaTra.Patient.Data;
using Xunit;

namespace CentralMonitor.Tests
{
    /// <summary>
    /// The local layout file CentralMonitor.Config.xml (AppConfig with the names of ConfigHelper):
    /// what the settings screen saves is what the wall reads back. The file lives below the local
    /// application data folder, which the tests point (XDG_DATA_HOME under Mono) at a temporary one.
    /// </summary>
    public class ConfigFileTests
    {
        /// <summary>
        /// A fresh folder name per run, so repeated or parallel runs never share a layout file.
        /// </summary>
        private static readonly string _root = Path.Combine(Path.GetTempPath(), "CentralMonitorTests_" + Guid.NewGuid().ToString("N"));

        static ConfigFileTests()
        {
            Directory.CreateDirectory(_root);
            // Set in the static constructor, before any instance exists, so the path the
            // constructor deletes already lies under _root.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", _root);
        }

        public ConfigFileTests()
        {
            // Every test starts without a layout file; File.Delete does nothing when the file is
            // missing.
            File.Delete(Path.Combine(CommonPaths.LocalAppData, "CentralMonitor.Config.xml"));
        }

        private static MonitorSetupViewModel _Monitor(string uid, params SettingsCellInfo[] cells)
        {
            return new MonitorSetupViewModel(null) { MonitorUID = uid, MonitorCells = cells.ToList() };
        }

        private static SettingsCellInfo _Cell(string uid, int x, int y, string examSpace)
        {
            return new SettingsCellInfo { MonitorUID = uid, PositionX = x, PositionY = y, ExamSpace = examSpace };
        }

        [Fact]
        public void SavedLayoutAndPanelCountAreReadBack()
        {
            var saving = new AppConfig(true);
            saving.SaveMonitorsSection(new List<MonitorSetupViewModel>
            {
                _Monitor("M1", _Cell("M1", 1, 1, "Bed 1"), _Cell("M1", 1, 2, "Bed 2")),
                _Monitor("M2", _Cell("M2", 2, 2, "Bed 3"))
            });
            // The panel count is stored as text and read back as the number 9.
            saving.Set(ConfigHelper.NumberOfPanelsPerScreen, "9");

            // A second instance, so the values must come back through the file rather than from
            // the saving object.
            var reading = new AppConfig(true);
            Assert.Equal(9, reading.PanelsPerScreenCount);
            Assert.Equal(new[] { "Bed 1", "Bed 2" }, reading.Thumbnails("M1").Select(x => x.ExamSpace).OrderBy(x => x));
            Assert.Equal("Bed 2", reading.Thumbnails("M1", 1, 2).ExamSpace);
            Assert.Equal("Bed 3", reading.Thumbnails("M2", 2, 2).ExamSpace);
            // A position with no saved cell gives null, not an empty cell.
            Assert.Null(reading.Thumbnails("M2", 1, 1));
        }

        [Fact]
        public void CellsWithoutPositionOrExamSpaceAreNotSaved()
        {
            var config = new AppConfig(true);
            // position 0 is the placeholder the layout screen gives a space found in no cell
            config.SaveMonitorsSection(new List<MonitorSetupViewModel>
            {
                _Monitor("M1", _Cell("", 0, 0, "Bed 9"), _Cell("M1", 1, 1, null), _Cell("M1", 2, 1, "Bed 1"))
            });

            // Only the third cell has both a position and an exam space, so it is the only one
            // kept.
            Assert.Equal(new[] { "Bed 1" }, config.Thumbnails().Select(x => x.ExamSpace));
        }

        [Fact]
        public void MissingFileIsCreatedAndGivesTheDefaults()
        {
            var config = new AppConfig(true);

            // With no file the defaults are 4 panels per screen and no thumbnails.
            Assert.Equal(4, config.PanelsPerScreenCount);
            Assert.Empty(config.Thumbnails());
            Assert.True(File.Exists(Path.Combine(CommonPaths.LocalAppData, "CentralMonitor.Config.xml")));
        }

        [Fact]
        public void LayoutSavedAgainReplacesTheOldOne()
        {
            var config = new AppConfig(true);
            config.SaveMonitorsSection(new List<MonitorSetupViewModel> { _Monitor("M1", _Cell("M1", 1, 1, "Bed 1")) });
            Assert.Single(config.Thumbnails());

            config.SaveMonitorsSection(new List<MonitorSetupViewModel> { _Monitor("M1", _Cell("M1", 1, 1, "Bed 2")) });

            // Read through a new instance: the Bed 1 cell at the same position must be gone from
            // the file, not merely overwritten in memory.
            Assert.Equal("Bed 2", new AppConfig(true).Thumbnails("M1", 1, 1).ExamSpace);
        }
    }
}
