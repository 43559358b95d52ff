/*
 * Implements IMessageBoxService without showing any window. Both question methods always return
 * Cancel, and every message method has an empty body, so calling them has no visible effect. Any
 * caller that acts only on a Yes answer takes its negative path whenever this implementation is
 * the registered service.
 */
using System.Windows;
using ralvaTra.Patient.Data;
using Toolbox.Utils;
using Toolbox.Utils.Interfaces;
using MessageBoxResult = Toolbox.Utils.Interfaces.MessageBoxResult;

namespace ralvaTra.Patient.Client.Logics.ViewModelServices
{
    public class UIServices : IMessageBoxService
    {
        #region IMessageBoxService Members

        /// <summary>
        /// Returns Cancel regardless of caption, question or parent, so a check such as "==
        /// MessageBoxResult.Yes" is false here.
        /// </summary>
        public MessageBoxResult ShowYesNoQuestion(string caption, string question, Window parent = null)
        {
            return MessageBoxResult.Cancel;
        }

        public MessageBoxResult ShowYesNoCancelQuestion(string caption, string question, Window parent = null)
        {
            return MessageBoxResult.Cancel;
        }

        public void ShowErrorMessage(string caption, string message, Window parent = null)
        {

        }

        public void ShowSucceedMessage(string caption, string message, Window parent = null)
        {

        }

        public void ShowInfoMessage(string caption, string message, Window parent = null)
        {

        }

        public void ShowWarningMessage(string caption, string message, Window parent = null)
        {

        }

        /// <summary>
        /// Overload without a parent window; like the other message methods it returns without
        /// doing anything.
        /// </summary>
        public void ShowWarningMessage(string caption, string message)
        {

        }

        public void ShowExceptionErrorMessage(string caption, object sender, ErrorHandlerEventArgs e, Window parent = null)
        {
        }

        #endregion //IMessageBoxService Members
    }
}
