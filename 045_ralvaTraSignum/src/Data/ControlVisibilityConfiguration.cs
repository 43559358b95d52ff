using System.Configuration;

namespace ralvaTra.Signum.Data
{
    /// <summary>
    /// ConfigurationSection that handles the control visibility of the StatisticsView.
    /// </summary>
    public class ControlVisibilityConfiguration : ConfigurationSection
    {
        /// <summary>
        /// Creates a new ConfigurationSection for control visibility.
        /// </summary>
        public ControlVisibilityConfiguration()
        {
        }

        /// <summary>
        /// Gets or sets the name of the control.
        /// </summary>
        [ConfigurationProperty("name", IsRequired = true, IsKey = true)]
        public string Name
        {
            get
            {
                // The indexer key must match the "name" attribute declared on this property; Name
                // is the key of the section.
                return (string)this["name"];
            }
            set
            {
                this["name"] = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indication whether the control should be visible.
        /// </summary>
        [ConfigurationProperty("isvisible", DefaultValue = true, IsRequired = true)]
        public bool IsVisible
        {
            get
            {
                // The cast relies on the property being declared as bool with a default of true.
                return (bool)this["isvisible"];
            }
            set
            {
                this["isvisible"] = value;
            }
        }
    }
}
