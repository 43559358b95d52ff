using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using log4net;

namespace Toolbox.Utils.UITools
{
    /// <summary>
    /// Shows a busy cursor until disposed (use with using): the hourglass when wait is true, the
    /// arrow with the busy sign (UI still usable) when false. The cursor that was set before comes
    /// back on Dispose, so nested cursors restore in order. A named cursor logs how long it was
    /// shown.
    /// </summary>
    public class WaitCursor : IDisposable
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(WaitCursor));

        private readonly string _name;
        private readonly Stopwatch _watch = Stopwatch.StartNew();
        // a Cursor; typed object so that the class loads where WPF is missing (Mono)
        private object _previousCursor;
        private bool _disposed;

        public WaitCursor() : this(null, true)
        {
        }

        public WaitCursor(bool wait) : this(null, wait)
        {
        }

        public WaitCursor(string name, bool wait = true)
        {
            _name = name;
            if (_WpfLoaded())
                _SetCursor(wait);
        }

        private void _SetCursor(bool wait)
        {
            _OnUIThread(() =>
            {
                _previousCursor = Mouse.OverrideCursor;
                Mouse.OverrideCursor = wait ? Cursors.Wait : Cursors.AppStarting;
            });
        }

        private void _RestoreCursor()
        {
            _OnUIThread(() => Mouse.OverrideCursor = (Cursor)_previousCursor);
        }

        /// <summary>
        /// Only a process that loaded WPF can have a cursor to show.
        /// </summary>
        private static bool _WpfLoaded()
        {
            return AppDomain.CurrentDomain.GetAssemblies().Any(a => a.GetName().Name == "PresentationFramework");
        }

        public void Dispose()
        {
            if (_disposed)
                return;
            _disposed = true;
            if (_WpfLoaded())
                _RestoreCursor();
            if (_name != null)
                _logger.Debug(_name + " took " + _watch.ElapsedMilliseconds + " ms");
        }

        private static void _OnUIThread(Action action)
        {
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher == null)
                return;
            if (dispatcher.CheckAccess())
                action();
            else
                dispatcher.BeginInvoke(action);
        }
    }
}
