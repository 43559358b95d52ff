/*
 * Maps the service's question and message calls onto the WPF MessageBox, each with a fixed button
 * set and icon. Every display goes through _Show, and _Convert turns WPF results into the
 * interface's own MessageBoxResult. The Show…Message methods are virtual, and
 * ShowExceptionErrorMessage goes through ShowErrorMessage, so overriding ShowErrorMessage also
 * changes how exceptions are shown.
 */
using System.ServiceModel;
using System.Windows;
using Toolbox.Utils.Interfaces;
using MessageBoxResult = Toolbox.Utils.Interfaces.MessageBoxResult;

namespace Toolbox.Utils.ViewModelServices
{
    /// <summary>
    /// IMessageBoxService over the WPF message box; with a parent window the box is modal to it.
    /// </summary>
    public class MessageBoxService : IMessageBoxService
    {
        public MessageBoxResult ShowYesNoQuestion(string caption, string question, Window parent = null)
        {
            return _Convert(_Show(parent, question, caption, MessageBoxButton.YesNo, MessageBoxImage.Question));
        }

        public MessageBoxResult ShowYesNoCancelQuestion(string caption, string question, Window parent = null)
        {
            return _Convert(_Show(parent, question, caption, MessageBoxButton.YesNoCancel, MessageBoxImage.Question));
        }

        public virtual void ShowErrorMessage(string caption, string message, Window parent = null)
        {
            _Show(parent, message, caption, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        /// <summary>
        /// This method uses the same icon and button as ShowInfoMessage, and the two can be
        /// overridden separately.
        /// </summary>
        public virtual void ShowSucceedMessage(string caption, string message, Window parent = null)
        {
            _Show(parent, message, caption, MessageBoxButton.OK, MessageBoxImage.Information);
        }

        public virtual void ShowInfoMessage(string caption, string message, Window parent = null)
        {
            _Show(parent, message, caption, MessageBoxButton.OK, MessageBoxImage.Information);
        }

        public virtual void ShowWarningMessage(string caption, string message, Window parent = null)
        {
            _Show(parent, message, caption, MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        /// <summary>
        /// A message that is a resource key (ends in "String") is translated. Service faults show
        /// the message only; other exceptions add their stack trace.
        /// </summary>
        public void ShowExceptionErrorMessage(string caption, object sender, ErrorHandlerEventArgs e, Window parent = null)
        {
            string message = e.Exception.Message;
            // A message "FileNotFoundString" is passed to StringLoader.LoadString and its result
            // is shown, while "File not found" is shown as it is.
            if (message.EndsWith("String"))
                message = StringLoader.LoadString(message);
            if (!(e.Exception is FaultException))
                message += "\n" + e.Exception.StackTrace;
            ShowErrorMessage(caption, message, parent);
        }

        private static System.Windows.MessageBoxResult _Show(Window parent, string text, string caption, MessageBoxButton button, MessageBoxImage image)
        {
            // The owner overload keeps the box tied to that window, so the box blocks it while
            // open.
            return parent != null ? MessageBox.Show(parent, text, caption, button, image) : MessageBox.Show(text, caption, button, image);
        }

        private static MessageBoxResult _Convert(System.Windows.MessageBoxResult result)
        {
            switch (result)
            {
                case System.Windows.MessageBoxResult.Yes: return MessageBoxResult.Yes;
                case System.Windows.MessageBoxResult.No: return MessageBoxResult.No;
                case System.Windows.MessageBoxResult.OK: return MessageBoxResult.OK;
                // Anything other than Yes, No or OK, including Cancel and None, comes back as
                // Cancel.
                default: return MessageBoxResult.Cancel;
            }
        }
    }
}
