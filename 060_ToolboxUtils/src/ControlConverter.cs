/*
 * Renders a WPF element into a 96 DPI bitmap in the given pixel format. The element is laid out
 * within the given size, and its resulting desired size, truncated to whole pixels, becomes the
 * bitmap size.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.Windows.Ink;

namespace Toolbox.Utils
{
    public class ControlConverter
    {
        public static RenderTargetBitmap getImageFromControl(FrameworkElement controlToConvert, PixelFormat format, Size size)
        {
            Transform tfTemp = controlToConvert.LayoutTransform;

            controlToConvert.Measure(size);
            // Measure and Arrange must run before Render so the element has a layout; the size
            // argument only bounds the measurement.
            controlToConvert.Arrange(new Rect(controlToConvert.DesiredSize));
            size = controlToConvert.DesiredSize;

            RenderTargetBitmap rtbControl = new RenderTargetBitmap((int)size.Width, (int)size.Height, 96.0, 96.0, format);

            rtbControl.Render(controlToConvert);

            return rtbControl;
        }
    }
}
