/*
 * Reads a visual's DPI scale from its window's transform-to-device matrix, keeping 1.0 for both
 * axes when none is available.
 */
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using ralvaTra.Signum.Data;

namespace ralvaTra.Signum.ViewModels
{
    public class DpiScaleProvider : IDpiScaleProvider
    {
        public double DpiXFactor { get; private set; }
        public double DpiYFactor { get; private set; }
        public DpiScaleProvider()
        {
            DpiXFactor = DpiYFactor = 1.0;
        }

        public DpiScaleProvider(Visual visual)
            : this()
        {
            // A visual not hosted in a window keeps the 1.0 defaults.
            if (!(PresentationSource.FromVisual(visual) is HwndSource source)) return;
            Matrix m = source.CompositionTarget.TransformToDevice;
            DpiXFactor = m.M11;
            DpiYFactor = m.M22;
        }
    }
}
