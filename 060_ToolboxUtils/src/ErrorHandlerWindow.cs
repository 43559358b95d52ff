using System;
using System.Windows;
using log4net;
using Toolbox.Utils.Interfaces;

namespace Toolbox.Utils
{
    /// <summary>
    /// Window that shows the errors reported through an IErrorHandler while it is open: logged,
    /// then shown by the registered IMessageBoxService, or a plain message box when none is
    /// registered. A null handler or a null error shows nothing.
    /// </summary>
    public class ErrorHandlerWindow : Window
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(ErrorHandlerWindow));
        private IErrorHandler _errorHandler;

        public ErrorHandlerWindow() : this(null)
        {
        }

        public ErrorHandlerWindow(IErrorHandler errorHandler)
        {
            _errorHandler = errorHandler;
            if (_errorHandler != null)
            {
                _errorHandler.ExceptionCaught += _ErrorHandlerExceptionCaught;
                Closed += (s, e) => _errorHandler.ExceptionCaught -= _ErrorHandlerExceptionCaught;
            }
        }

        /// <summary>
        /// Shows the errors of another handler from now on, e.g. the main view model a program
        /// creates only after its window.
        /// </summary>
        protected void SetErrorHandler(IErrorHandler errorHandler)
        {
            if (_errorHandler != null)
                _errorHandler.ExceptionCaught -= _ErrorHandlerExceptionCaught;
            else
                Closed += (s, e) => { if (_errorHandler != null) _errorHandler.ExceptionCaught -= _ErrorHandlerExceptionCaught; };
            _errorHandler = errorHandler;
            if (_errorHandler != null)
                _errorHandler.ExceptionCaught += _ErrorHandlerExceptionCaught;
        }

        private void _ErrorHandlerExceptionCaught(object sender, ErrorHandlerEventArgs e)
        {
            if (e.Exception == null)
                return;
            _logger.Error(e.Exception);
            Dispatcher.BeginInvoke(new Action(() =>
            {
                string caption = StringLoader.LoadString("ErrorString");
                var messageBoxService = ServiceContainer.Current.GetService<IMessageBoxService>();
                if (messageBoxService != null)
                    messageBoxService.ShowExceptionErrorMessage(caption, sender, e, this);
                else
                    MessageBox.Show(this, e.Exception.Message, caption, MessageBoxButton.OK, MessageBoxImage.Error);
            }));
        }
    }
}
