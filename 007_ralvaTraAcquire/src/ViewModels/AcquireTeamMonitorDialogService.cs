/*
 * Shows dialogs for the Acquire team monitor as transparent windows over the owner, using user
 * control content loaded by name. For modal dialogs only, it raises ModalDialogOpened just before
 * the window blocks and ModalDialogClosed when it closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using ralvaTra.Patient.CommonUI.CustomControls;
using ralvaTra.Patient.ViewModels;

namespace ralvaTra.Acquire.ViewModels
{
    public class AcquireTeamMonitorDialogService : DialogService
    {
        public AcquireTeamMonitorDialogService(Window owner) : base(owner)
        {
        }

        public event EventHandler ModalDialogOpened;
        public event EventHandler ModalDialogClosed;

        public virtual void OnModalDialogOpened(EventArgs e) => ModalDialogOpened?.Invoke(this, e);
        public virtual void OnModalDialogClosed(EventArgs e) => ModalDialogClosed?.Invoke(this, e);

        public override object ShowTransparentDialog(string dialogName, string assemblyName, object datacontext, double opacity, bool keepWaiting, out object dialogInstance, bool topmostWindow = true)
        {
            UserControl content = LoadUserControlContent(dialogName, assemblyName);

            // MaxHeight is the owner's height minus 60, but at least 200. An owner 500 high gives
            // 440, and one 230 high gives 200.
            TransparentDialog dialog = new TransparentDialog
            {
                Content    = content,
                DataContext = datacontext,
                Owner      = _owner,
                Topmost    = topmostWindow,
                MaxHeight = Math.Max(200, _owner.ActualHeight - 60)
            };

            dialogInstance = dialog;
                
            // A modal dialog is never topmost and returns the ShowDialog result. A modeless one
            // raises no events and returns null.
            if (keepWaiting)
            {
                dialog.Closed += (sender, e) => OnModalDialogClosed(e);

                dialog.Topmost = false;
                OnModalDialogOpened(new EventArgs());
                return dialog.ShowDialog();
            }
            else
            {
                dialog.Show();
                return null;
            }
        }
    }
}
