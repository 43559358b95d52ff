using System;
using System.Threading.Tasks;
using System.Windows;
using log4net;
using Toolbox.Utils.Interfaces;

namespace Toolbox.Utils
{
    /// <summary>
    /// Base of the view models: property notification, services from the ServiceContainer,
    /// localized strings and a logger named after the concrete type.
    /// </summary>
    public class ViewModelBase : NotifyPropertyChanged, IDisposable
    {
        private ILog _logger;

        protected virtual ILog _Logger
        {
            get { return _logger ?? (_logger = LogManager.GetLogger(GetType())); }
        }

        protected TServiceContract _GetService<TServiceContract>()
        {
            return ServiceContainer.Current.GetService<TServiceContract>();
        }

        protected string _LoadString(string key)
        {
            return StringLoader.LoadString(key);
        }

        /// <summary>
        /// Runs action on the UI thread and waits for it; runs it directly when already there or
        /// when there is no WPF application.
        /// </summary>
        protected void _DispatcherInvoke(Action action)
        {
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher == null || dispatcher.CheckAccess())
                action();
            else
                dispatcher.Invoke(action);
        }

        /// <summary>
        /// Queues action on the UI thread; the task ends when it has run.
        /// </summary>
        protected Task _DispatcherInvokeAsync(Action action)
        {
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher == null)
            {
                action();
                return Task.FromResult(0);
            }
            return dispatcher.InvokeAsync(action).Task;
        }

        /// <summary>
        /// Runs action on the UI thread without waiting: at once when already on it and
        /// runNowOnUIThread is set, otherwise queued (so the current handler finishes first). With
        /// no WPF application it runs directly.
        /// </summary>
        protected void _DispatcherBeginInvoke(Action action, bool runNowOnUIThread = true)
        {
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher == null || (runNowOnUIThread && dispatcher.CheckAccess()))
                action();
            else
                dispatcher.BeginInvoke(action);
        }

        /// <summary>
        /// Shows the error through the registered IMessageBoxService; without one it is only
        /// logged.
        /// </summary>
        protected void _DisplayErrorMessage(string caption, string message)
        {
            _Logger.Error(caption + ": " + message);
            _GetService<IMessageBoxService>()?.ShowErrorMessage(caption, message);
        }

        public override void Dispose()
        {
        }
    }
}
