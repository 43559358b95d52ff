using System.Collections.Generic;
using ralvaTra.Localization;
using ralvaTra.Signum.Data.DisplayTypes;

namespace ralvaTra.Signum.Controls.Settings.MontageGroup.MontageEditor
{
    /// <summary>
    /// The display types a montage trace can be given in the trace editor, with their texts.
    /// </summary>
    public static class DisplayTypeNames
    {
        public static readonly Dictionary<DisplayTypeEnum, string> DisplayTypeStrings = new Dictionary<DisplayTypeEnum, string>
        {
            { DisplayTypeEnum.Off, Strings.OffString },
            { DisplayTypeEnum.Trace, Strings.DisplayTypeTraceString },
            { DisplayTypeEnum.Numerical, Strings.DisplayTypeNumericalString },
            { DisplayTypeEnum.Both, Strings.DisplayTypeTraceAndNumericalString }
        };
    }
}
