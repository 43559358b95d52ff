/*
 * Message box contract with its own result type; parent windows are WPF Window objects.
 */
using System.Windows;

namespace Toolbox.Utils.Interfaces
{
    /// <summary>
    /// Inside this namespace this enum takes precedence over System.Windows.MessageBoxResult, so
    /// implementations must map WPF results onto these four values.
    /// </summary>
    public enum MessageBoxResult
    {
        Yes,
        No,
        Cancel,
        OK
    }

    public interface IMessageBoxService
    {
        #region public  methods
        /// <summary>
        /// Every method takes an optional owner window, null by default.
        /// </summary>
        MessageBoxResult ShowYesNoQuestion(string caption, string question, Window parent = null);
        MessageBoxResult ShowYesNoCancelQuestion(string caption, string question, Window parent = null);
        void ShowErrorMessage(string caption, string message, Window parent = null);
        void ShowSucceedMessage(string caption, string message, Window parent = null);
        void ShowInfoMessage(string caption, string message, Window parent = null);
        void ShowWarningMessage(string caption, string message, Window parent = null);
        void ShowExceptionErrorMessage(string caption, object sender, ErrorHandlerEventArgs e, Window parent = null);
        #endregion
    }
}
