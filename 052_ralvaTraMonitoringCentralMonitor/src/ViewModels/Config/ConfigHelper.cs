/*
 * Names the configuration keys and the section used by the settings code. It also defines the
 * typed section, collection and element classes that System.Configuration uses to bind the
 * DisplayConfig section. DisplayConfig holds one default collection whose child elements become
 * ThumbnailConfigElement instances. Each element describes one monitor cell by monitor id, x and y
 * position, and an optional exam space.
 */
namespace ralvaTra.Monitoring.CentralMonitor.ViewModels.Config
{
    public static class ConfigHelper
    {
        public static string MonitorsCount => "MonitorsCount";
        public static string NumberOfPanelsPerScreen => "NumberOfPanelsPerScreen";
        public static string MainWindowWidth => "MainWindowWidth";

        public static string SingleMonitorConfig => "ThumbnailConfig";

        public static string DisplayConfig => "DisplayConfig";

    }

    public class DisplayConfig : System.Configuration.ConfigurationSection
    {
        /// <summary>
        /// The empty name together with IsDefaultCollection makes the cell elements direct children
        /// of the section element, with no wrapping collection element.
        /// </summary>
        [System.Configuration.ConfigurationProperty("", IsDefaultCollection = true, IsRequired = true)]
        public ThumbnailConfigCollection Instance
        {
            get => (ThumbnailConfigCollection)base[""];
            set => base[""] = value;
        }
    }

    public class ThumbnailConfigCollection : System.Configuration.ConfigurationElementCollection
    {
        /// <summary>
        /// The configuration system calls this to create an element for each child it reads from
        /// the file.
        /// </summary>
        protected override System.Configuration.ConfigurationElement CreateNewElement()
        {
            return new ThumbnailConfigElement();
        }

        protected override object GetElementKey(System.Configuration.ConfigurationElement element)
        {
            return (ThumbnailConfigElement)element;
        }

        public void Add(ThumbnailConfigElement thumbnailConfigElement)
        {
            BaseAdd(thumbnailConfigElement);
        }
    }

    public class ThumbnailConfigElement : System.Configuration.ConfigurationElement
    {
        [System.Configuration.ConfigurationProperty("MonitorUID", IsKey = true, IsRequired = true)]
        public string MonitorUID
        {
            get => (string)base["MonitorUID"];
            set => base["MonitorUID"] = value;
        }

        [System.Configuration.ConfigurationProperty("PositionX", IsRequired = true)]
        public int PositionX
        {
            get => (int)base["PositionX"];
            set => base["PositionX"] = value;
        }

        [System.Configuration.ConfigurationProperty("PositionY", IsRequired = true)]
        public int PositionY
        {
            get => (int)base["PositionY"];
            set => base["PositionY"] = value;
        }

        [System.Configuration.ConfigurationProperty("ExamSpace", IsRequired = false)]
        public string ExamSpace
        {
            get => (string)base["ExamSpace"];
            set => base["ExamSpace"] = value;
        }

        [System.Configuration.ConfigurationProperty("Endpoint", IsRequired = false)]
        public string Endpoint
        {
            get => (string)base["Endpoint"];
            set => base["Endpoint"] = value;
        }

        /// <summary>
        /// These have no ConfigurationProperty attribute, so they are neither read from the file
        /// nor written to it.
        /// </summary>
        public System.Guid ElementId { get; set; }

        public System.Guid UserId { get; set; }
    }
}
