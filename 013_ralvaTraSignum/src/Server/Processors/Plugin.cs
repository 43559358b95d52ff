/*
 * Holds a plugin's name and its "InitialConfig" key, both built from a Plugins value, plus source,
 * target and result-count fields.
 */
namespace ralvaTra.Signum.Server.Processors
{
    public class Plugin
    {
        public string Name;
        public string InitialConfig;
        public uint sourceID;
        public uint targetID;
        public uint NumResults;

        public Plugin(Plugins plugin)
        {
            Name = plugin.ToString();
            InitialConfig = string.Format("{0}InitialConfig", plugin);
        }
    }
}
