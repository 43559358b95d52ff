/*
 * Describes one configured log folder: its required source path and zip folder name, plus an
 * optional hour limit that the zip builder treats as 48 when absent.
 */
using System;
using System.Configuration;

namespace ReportIssue
{
    public class FolderWithLogFiles : ConfigurationElement
    {
        [ConfigurationProperty("FolderPath", IsRequired = true)]
        public string FolderPath { get { return this["FolderPath"] as string; } }

        [ConfigurationProperty("FolderInZip", IsRequired = true)]
        public string FolderInZip { get { return this["FolderInZip"] as string; } }

        [ConfigurationProperty("LimitHoursOld", IsRequired = false)]
        public Nullable<int> LimitHoursOld { get { return this["LimitHoursOld"] as Nullable<int>; } }
    }
}
