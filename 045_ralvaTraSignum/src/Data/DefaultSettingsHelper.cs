/*
 * Looks up a label by name or a series description by id in the config cache. It returns false
 * instead of throwing when nothing matches or no cache was given. Each lookup fetches the whole
 * array for one info type and takes its first matching element.
 */
using System;
using Toolbox.Utils.ExtensionMethods;

namespace ralvaTra.Signum.Data
{
    public class DefaultSettingsHelper
    {
        private IConfigCache _config;

        public DefaultSettingsHelper(IConfigCache config)
        {
            _config = config;
        }

        public bool TryGetLabel(string labelName, out Label label)
        {
            if (_config == null)
            {
                label = null;
                return false;
            }

            var labels = _config.GetConfigInfo(InfoTypes.LabelInfo);
            // Name match ignores case. If several labels share a name the first in array order
            // wins.
            label = Array.Find(labels, x => x.Name.EqualsOrdinalIgnoreCase(labelName)) as Label;
            // The cast comes after the search, so if the first name match is not a Label the
            // result is false even when a later element is one.
            if (label == null)
            {
                return false;
            }

            return true;
        }

        public bool TryGetSeriesDescription(Guid seriesDescriptionId, out SeriesDescription desc)
        {
            if (_config == null)
            {
                desc = null;
                return false;
            }

            var descriptions = _config.GetConfigInfo(InfoTypes.SensorTypeInfo);
            // Array.Find stops at the first match; new Guid throws FormatException for any element
            // before it whose UniqueId is not GUID text.
            desc = Array.Find(descriptions, x => new Guid(x.UniqueId) == seriesDescriptionId) as SeriesDescription;
            return desc != null;
        }
    }
}
