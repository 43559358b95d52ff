/*
 * Implements the message box service without showing any dialog: both question methods return Yes
 * whatever the caption, question or parent, and the error, success, info and warning methods do
 * nothing.
 */
using ralvaTra.Patient.Client.Logics;
using Toolbox.Utils.Interfaces;
using System.Windows;
using MessageBoxResult = Toolbox.Utils.Interfaces.MessageBoxResult;

namespace ralvaTra.Patient.Client.Logics.ViewModelServices {
    public class UIServices : IMessageBoxService {
        /// <summary>
        /// Callers that branch on the answer always take the Yes path, so No and Cancel branches
        /// are never reached here.
        /// </summary>
        public MessageBoxResult ShowYesNoQuestion(string caption, string question, Window parent = null) {
            return MessageBoxResult.Yes;
        }

        public MessageBoxResult ShowYesNoCancelQuestion(string caption, string question, Window parent = null) {
            return MessageBoxResult.Yes;
        }

        public void ShowErrorMessage(string caption, string message, Window parent = null) {
        }

        public void ShowSucceedMessage(string caption, string message, Window parent = null) {
        }

        public void ShowInfoMessage(string caption, string message, Window parent = null) {
        }

        public void ShowWarningMessage(string caption, string message, Window parent = null) {
        }
    }
}
