using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using ralvaTra.Patient.CommonUI;
using ralvaTra.Signum.ViewModels;
using ralvaTra.Signum.ViewModels.Settings;
using ralvaTra.Localization;
using Toolbox.Utils;
using Toolbox.Utils.UITools;


namespace ralvaTra.Signum.Controls.CommonControls
{
    /// <summary>
    /// This class inherits from UserControl and its only purpose
    /// is to show a save changes dialog when clicking on a different
    /// tab than the showed viewmodel is in.
    /// </summary>
    public class InterceptLeaveTabControl : UserControl
    {
        /// <summary>
        /// When working with the _PART_TabControl, you can use this handler
        /// to intercept the user Tabclick and display a saving dialog if needed.
        /// </summary>
        protected virtual void _PARTTabControlPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                TabItem ti = VisualHelper.FindVisualParent<TabItem>(e.Source as UIElement);
                if (ti == null)
                {
                    return;
                }

                var result = this._ShowSaveChangesDialog();
                // False from the dialog, meaning the user cancelled, swallows the click so the
                // current tab stays selected.
                if(result.HasValue && !result.Value)
                {
                    e.Handled = true;
                    return;
                }

                // Selecting the tab here, after the dialog, means it is chosen only once the user
                // has confirmed or nothing was unsaved.
                TabControl tc = (TabControl)ti.Parent;
                tc.SelectedItem = ti;
            }
            catch (Exception ex)
            {
                // Any failure is reported to the user instead of propagating out of the mouse
                // handler.
                ServiceContainer.Current.GetService<Toolbox.Utils.Interfaces.IMessageBoxService>().ShowErrorMessage(ralvaTra.Localization.Strings.MessageBoxErrorCaptionString, ex.ToString(), null);
            }
        }

        /// <summary>
        /// Show a save changes dialog, if the ViewModel is a ISaveApplyDiscardViewModel
        /// or a ReaderStateManager, whose settings ViewModel is then used.
        /// </summary>
        /// <returns>Null if the ViewModel had no changes, or the user status otherwise</returns>
        protected Boolean? _ShowSaveChangesDialog()
        {
            var viewModel = this.DataContext;

            ISaveApplyDiscardViewModel vm = null;
            if (viewModel is ISaveApplyDiscardViewModel)
            {
                vm = viewModel as ISaveApplyDiscardViewModel;
            }
            else if (viewModel is ReaderStateManager)
            {
                // A ReaderStateManager is assumed to be a SignumStateManager; any other subtype
                // throws InvalidCastException, which the click handler reports.
                vm = ((SignumStateManager)(viewModel as ReaderStateManager)).ViewModels.SettingsViewModel;
            }

            bool? result = null;

            if (vm != null)
            {
                bool isChanged = vm.IsChanged;

                if (isChanged)
                {
                    // Checks and messages for aborting queued setups.
                    bool lIsAmpNotConnected = vm.IsAcquireSystem
                        && vm.ShouldBeRecordingToAmp
                        && !vm.IsAmplifierConnected;
                    bool lIsCatchupInProgress = vm.IsCatchupInProgress;

                    // Amplifier-not-connected takes priority over catch-up when both hold.
                    string lMessage = lIsAmpNotConnected ?
                        ralvaTra.Localization.Strings.UnappliedChangesWhileAmpNotConnectedAndRecordingString :
                        lIsCatchupInProgress ?
                        ralvaTra.Localization.Strings.UnappliedChangesWhileCatchupMessageString :
                        ralvaTra.Localization.Strings.UnappliedChangesMessageString;

                    // Checks for disabling buttons in message box.
                    bool lReadOnly = lIsAmpNotConnected | lIsCatchupInProgress;
                    bool lIsSaveButtonEnabled = !lReadOnly;
                    bool lIsApplyButtonEnabled = !lReadOnly;
                    bool lIsDiscardButtonEnabled = true;
                    bool lIsCancelButtonEnabled = true;

                    // Show a dialog for saving the settings
                    var dialog = new FourButtonMessageBox(
                      ralvaTra.Localization.Strings.FourButtonMessageBoxCaptionString,
                      lMessage,
                      "SaveButtonContent", vm.SaveCommand,
                      "ApplyButtonContent", vm.ApplyCommand,
                      "DiscardDeleteButtonContent", vm.DiscardCommand,
                      "CancelButtonContent", new Command(() => true, () => { return; }),
                      4,
                      lIsSaveButtonEnabled, lIsApplyButtonEnabled, lIsDiscardButtonEnabled, lIsCancelButtonEnabled);

                    var win = this.GetParentWindow();

                    // Falls back to the main window so the modal dialog always has an owner.
                    dialog.Owner = win != null ? win : Application.Current.MainWindow;

                    result = dialog.ShowDialog();
                }
            }

            return result;
        }
    }
}
