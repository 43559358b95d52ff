using System.Configuration;
using System.Linq;
using ReportIssue;
using Xunit;

namespace Programs.Tests
{
    /// <summary>
    /// ReportIssue's zip and mail work lives in MainWindow (a WPF Window), which does not load
    /// here; what runs without a window is the configuration it reads.
    /// </summary>
    public class ReportIssueTests
    {
        [Fact]
        public void ShippedConfig_ListsTheLogFolders_AgeLimitOnlyWhereGiven()
        {
            FolderWithLogFiles[] folders = FoldersWithLogFilesConfig.GetConfig().FoldersWithLogFiles.Cast<FolderWithLogFiles>().ToArray();

            Assert.Equal(new[] { "ProgramData", "Temp" }, folders.Select(f => f.FolderInZip));
            Assert.StartsWith("%programdata%", folders[0].FolderPath);
            // An omitted LimitHoursOld reads as null, so the zip falls back to 48 hours.
            Assert.Null(folders[0].LimitHoursOld);
            Assert.Equal(24, folders[1].LimitHoursOld);
        }
    }
}
