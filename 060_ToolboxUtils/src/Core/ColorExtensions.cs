using System.Windows.Media;

namespace Toolbox.Utils
{
    public static class ColorExtensions
    {
        /// <summary>
        /// Colour of a stored 0xAARRGGBB number, as UITools.LongToColor.
        /// </summary>
        public static Color LongToColor(this long value)
        {
            return UITools.UITools.LongToColor(value);
        }
    }
}
