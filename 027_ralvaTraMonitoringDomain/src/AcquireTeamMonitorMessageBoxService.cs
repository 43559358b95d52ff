/*
 * Overrides each message-box method shown with an empty body, so error, success, info and warning
 * calls made through this service show nothing and return immediately, whatever caption, message
 * or parent window is passed.
 */
using System.Windows;

using Toolbox.Utils.ViewModelServices;

namespace ralvaTra.Monitoring.Domain
{
    public class AcquireTeamMonitorMessageBoxService : MessageBoxService
    {
        public override void ShowErrorMessage(string caption, string message, Window parent = null)
        {
        }

        public override void ShowSucceedMessage(string caption, string message, Window parent = null)
        {
        }

        public override void ShowInfoMessage(string caption, string message, Window parent = null)
        {
        }

        public override void ShowWarningMessage(string caption, string message, Window parent = null)
        {
        }
    }
}
