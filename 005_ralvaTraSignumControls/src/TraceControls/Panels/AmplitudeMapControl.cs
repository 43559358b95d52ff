/*
 * Hosts the native intensity-map window of an IntensityWrapper inside WPF. The constructor builds
 * the wrapper from azimuth and longitude arrays plus a file path. When WPF needs the child window,
 * BuildWindowCore has the wrapper create it under the given parent handle at position 0,0, and
 * DestroyWindowCore releases it through DeleteWindow.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using VTKGUIWrapper;

namespace ralvaTra.Signum.Controls.TraceControls.Panels
{
    class AmplitudeMapControl : System.Windows.Interop.HwndHost
    {
        private IntensityWrapper _intense;

        /// <summary>
        /// Exposed so the panel drives values, range, contours and redraws on the same wrapper that
        /// owns the hosted window.
        /// </summary>
        public IntensityWrapper IntensityMap { get { return _intense; } }

        internal AmplitudeMapControl(double[] azi, double[] longitude, string file)
        {                                    
            _intense = new IntensityWrapper(azi, longitude, file);
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
        }

        protected override HandleRef BuildWindowCore(HandleRef hwndParent)
        {
            var parentGrid = this.Parent;
            IntPtr hwndControl = _intense.SetWindow(hwndParent.Handle, 0,0);            
            return new HandleRef(this, hwndControl);
        }

        protected override void DestroyWindowCore(HandleRef hwnd)
        {            
            _intense.DeleteWindow();
        }
    }
}
