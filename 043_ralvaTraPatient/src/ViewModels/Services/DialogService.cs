using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using ralvaTra.Patient.CommonUI.CustomControls;
using ralvaTra.Patient.Data;

namespace ralvaTra.Patient.ViewModels
{
    /// <summary>
    /// Shows a dialog's user control, named by type and assembly, in a transparent window owned by
    /// the application's main window.
    /// </summary>
    public class DialogService : IDialogService, IReconnectDialogService
    {
        protected Window _owner;
        private Window _reconnecting;

        public DialogService(Window owner)
        {
            _owner = owner;
        }

        /// <summary>
        /// A new instance of the user control typeName from assemblyName.
        /// </summary>
        public static UserControl LoadUserControlContent(string typeName, string assemblyName)
        {
            return (UserControl)Activator.CreateInstance(Assembly.Load(assemblyName).GetType(typeName, true));
        }

        public bool? ShowTransparentDialog(string dialogName, string assemblyName, object datacontext, double dialogOpacity = 0.9)
        {
            object dialog;
            return (bool?)ShowTransparentDialog(dialogName, assemblyName, datacontext, dialogOpacity, true, out dialog);
        }

        /// <summary>
        /// keepWaiting shows the dialog modal and returns its result; otherwise it is shown and null
        /// is returned at once.
        /// </summary>
        public virtual object ShowTransparentDialog(string dialogName, string assemblyName, object datacontext, double opacity, bool keepWaiting, out object dialogInstance, bool topmostWindow = true)
        {
            var dialog = new TransparentDialog
            {
                Content = LoadUserControlContent(dialogName, assemblyName),
                DataContext = datacontext,
                Owner = _owner,
                Topmost = topmostWindow,
                MaxHeight = Math.Max(200, _owner.ActualHeight - 60)
            };
            dialogInstance = dialog;
            if (keepWaiting)
            {
                dialog.Topmost = false;
                return dialog.ShowDialog();
            }
            dialog.Show();
            return null;
        }

        /// <summary>
        /// A new window owned by the main window, for the caller to fill and show.
        /// </summary>
        public object GetWindow()
        {
            return new Window { Owner = _owner };
        }

        /// <summary>
        /// Shows (once) a window saying the connection is being re-established; hidden again by
        /// HideReconnectingDialog. Callable from any thread.
        /// </summary>
        public void ShowReconnectingDialog()
        {
            _owner.Dispatcher.Invoke(() =>
            {
                if (_reconnecting != null)
                    return;
                _reconnecting = new TransparentDialog { Content = new TextBlock { Text = Localization.Strings.ConnectionTemporarilyLostErrorMessageString }, Owner = _owner };
                _reconnecting.Show();
            });
        }

        public void HideReconnectingDialog()
        {
            _owner.Dispatcher.Invoke(() =>
            {
                _reconnecting?.Close();
                _reconnecting = null;
            });
        }

        public object ShowTopMostModalDialog(string dialogName, string assemblyName, object datacontext)
        {
            object dialog;
            var content = LoadUserControlContent(dialogName, assemblyName);
            var window = new TransparentDialog { Content = content, DataContext = datacontext, Owner = _owner, Topmost = true };
            return window.ShowDialog();
        }
    }
}
