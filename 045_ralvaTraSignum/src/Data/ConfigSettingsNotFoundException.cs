using System.IO;

namespace ralvaTra.Signum.Data
{
    /// <summary>
    /// Undtagelse, der kastes hvis Signum.Server.Config.Settings.xml ikke kunne findes.
    /// </summary>
    public class ConfigSettingsNotFoundException : FileNotFoundException
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public ConfigSettingsNotFoundException()
            : base("ConfigSettingsNotFoundException", "Signum.Server.Config.Settings.xml")
        { }
    }
}
