// Stand-in for VTKGUIWrapper, the native VTK head-model (amplitude map) wrapper. Plain stand-in:
// it renders nothing and has no native window.
using System;

namespace VTKGUIWrapper
{
    public class IntensityWrapper
    {
        public IntensityWrapper(double[] azimuth, double[] longitude, string file) { }

        public IntPtr SetWindow(IntPtr parent, int x, int y) { return IntPtr.Zero; }
        public void DeleteWindow() { }
        public void SetScalpPoints(double[] azimuth, double[] longitude) { }
        public void SetValues(float[] values) { }
        public void SetRange(double min, double max) { }
        public void SetContourVisible(bool visible) { }
        public void SetContourInterval(double interval) { }
        public void Redraw() { }
        public void SaveToFile(string fileName) { }
    }
}
