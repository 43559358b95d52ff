/*
 * Reads the application's configuration section named FoldersWithLogFilesConfig. GetConfig fetches
 * the section through ConfigurationManager, and its FoldersWithLogFiles collection creates one
 * FolderWithLogFiles element per entry, keyed by that entry's FolderPath.
 */
using System.Configuration;

namespace ReportIssue
{
    /// <summary>
    /// The App.config section listing the folders whose log files go into the zip.
    /// </summary>
    public class FoldersWithLogFilesConfig : ConfigurationSection
    {
        public static FoldersWithLogFilesConfig GetConfig()
        {
            // GetSection returns null when the configuration has no section of this name, so
            // callers get null rather than an exception. A section registered under a different
            // type makes this cast throw.
            return (FoldersWithLogFilesConfig)ConfigurationManager.GetSection("FoldersWithLogFilesConfig");
        }

        [ConfigurationProperty("FoldersWithLogFiles")]
        public FoldersWithLogFiles FoldersWithLogFiles { get { return this["FoldersWithLogFiles"] as FoldersWithLogFiles; } }
    }

    public class FoldersWithLogFiles : ConfigurationElementCollection
    {
        protected override ConfigurationElement CreateNewElement()
        {
            return new FolderWithLogFiles();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((FolderWithLogFiles)element).FolderPath;
        }
    }
}
