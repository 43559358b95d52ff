/*
 * Camera resolutions numbered 0 to 12. Each has a Description giving its pixel size as width x
 * height, and NoCommand is an alias of Undefined.
 */
using System.ComponentModel;
using System.Windows.Controls;

namespace ralvaTra.Signum.Data
{
    public enum CameraResolutionEnum
    {
        /// <summary>
        /// Browsable(false) hides Undefined from property grids and any other UI that honours that
        /// attribute, since it has no pixel size.
        /// </summary>
        [Browsable(false)]
        Undefined = 0,
        [Description("320x240")]
        QVGA = 1,
        [Description("352x240")]
        AmCIF = 2,
        [Description("352x288")]
        CIF = 3,
        [Description("640x480")]
        VGA = 4,
        [Description("704x576")]
        HikD1 = 5,
        [Description("768x576")]
        PAL = 6,
        [Description("800x600")]
        SVGA = 7,
        [Description("1024x768")]
        XGA = 8,
        [Description("854x480")]
        FWVGA = 9,
        [Description("1280x720")]
        HD720 = 10,
        [Description("1920x1080")]
        HD1080 = 11,
        [Description("2048x1536")]
        QXGA = 12,
        // The name the Acquire camera settings view model uses for "no resolution known".
        [Browsable(false)]
        NoCommand = Undefined,
    }
}
