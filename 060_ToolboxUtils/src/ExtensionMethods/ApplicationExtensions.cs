using System;
using System.Windows;
using System.Windows.Input;

namespace Toolbox.Utils.ExtensionMethods
{
    public static class ApplicationExtensions
    {
        /// <summary>
        /// Makes the commands re-query CanExecute; queued on the application's UI thread, so it may
        /// be called from any thread (server logics events come from worker threads).
        /// </summary>
        public static void InvalidateRequerySuggested(this Application application)
        {
            application.Dispatcher.BeginInvoke(new Action(CommandManager.InvalidateRequerySuggested));
        }
    }
}
