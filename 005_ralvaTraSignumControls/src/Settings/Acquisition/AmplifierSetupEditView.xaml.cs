/*
 * Shows the setup control of whichever amplifier setup is selected in an
 * AmplifierSetupEditViewModel. When the DataContext becomes such a view model, the view subscribes
 * to its PropertyChanged event. A change to either selection property makes the view rebuild the
 * hosted content on the UI thread.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using log4net;
using Toolbox.Utils;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.ViewModels;
using ralvaTra.Signum.ViewModels.Settings;

namespace ralvaTra.Signum.Controls.Settings.Acquisition
{
    /// <summary>
    /// Interaction logic for AmplifierSetupEditView.xaml
    /// </summary>
    public partial class AmplifierSetupEditView : UserControl
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof (AmplifierSetupEditView));
 
        public AmplifierSetupEditView()
        {
            InitializeComponent();
            // The subscription to the view model's change events happens here, whenever a new
            // DataContext arrives, rather than in the constructor.
            DataContextChanged += AmplifierSetupEditView_DataContextChanged;
        }

    
        private void AmplifierSetupEditView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Any other DataContext type, including null, is ignored, so no handler is attached.
            if (e.NewValue is AmplifierSetupEditViewModel)
            {
// ReSharper disable once PossibleNullReferenceException
                ((NotifyPropertyChanged) (AmplifierSetupEditViewModel) e.NewValue).PropertyChanged +=
                    AmplifierSelectPropertyChanged;
            }
        }

        private void AmplifierSelectPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The names are compared as plain strings, so renaming either property in the view
            // model breaks this refresh.
            if (e.PropertyName == "SelectedAmplifierSetupViewModel" || e.PropertyName == "SelectedAmplifierSetup")
            {
                _CreateAmplifierView();
            }
        }

        private void _CreateAmplifierView()
        {
            try
            {
                // Dispatcher.Invoke runs the update synchronously on the UI thread, so the
                // property change may be raised from another thread.
                Dispatcher.Invoke(() =>
                {
                    if (DataContext is AmplifierSetupEditViewModel)
                    {
                        var amplifierSetupEditViewModel = (DataContext as AmplifierSetupEditViewModel);
                        if (amplifierSetupEditViewModel != null)
                        {
                            var setupVm = amplifierSetupEditViewModel.SelectedAmplifierSetupViewModel;
                            if (setupVm == null)
                            {
                                PART_AmpSetup.Content = null;
                                return;
                            }
                            // The setup view model supplies the control to show; this view only
                            // hosts it in PART_AmpSetup.
                            PART_AmpSetup.Content = setupVm.SetupViewControl;
                        }
                    }
                });
            }
            catch (Exception exp)
            {
                _logger.Error(exp);
                // The exception is logged and then rethrown, so the caller raising PropertyChanged
                // still sees the failure.
                throw;
            }
        }
    }
}
