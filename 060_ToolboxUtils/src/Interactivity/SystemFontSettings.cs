using System.Windows;
using System.Windows.Media;

namespace Toolbox.Utils.Interactivity
{
    /// <summary>
    /// The font family the system uses for its UI text (message font).
    /// </summary>
    public class SystemFontSettings
    {
        public FontFamily SelectedFontFamily
        {
            get { return SystemFonts.MessageFontFamily; }
        }
    }
}
