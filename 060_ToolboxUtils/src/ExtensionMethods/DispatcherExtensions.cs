using System;
using System.Windows.Threading;

namespace Toolbox.Utils
{
    public static class DispatcherExtensions
    {
        /// <summary>
        /// Runs action at once on the dispatcher's own thread, else queues it there with priority.
        /// </summary>
        public static void BeginInvokeIfRequired(this Dispatcher dispatcher, Action action, DispatcherPriority priority = DispatcherPriority.Normal)
        {
            if (dispatcher.CheckAccess())
                action();
            else
                dispatcher.BeginInvoke(action, priority);
        }
    }
}
