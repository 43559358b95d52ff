/*
 * Shows the selected amplifier setup from an ExamInfoViewModel's AmplifierSetupReadonlyViewModel
 * as a disabled, view-only control. The view watches its own DataContext through OnPropertyChanged
 * and keeps a PropertyChanged subscription on the nested readonly view model. Each change of
 * SelectedAmplifierSetupViewModel rebuilds the hosted content on the UI thread. Unlike the edit
 * view, it does not react to SelectedAmplifierSetup.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using log4net;
using Unity;
using Toolbox.Utils;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.ViewModels;
using ralvaTra.Signum.ViewModels.Settings;

namespace ralvaTra.Signum.Controls.Settings.Acquisition
{
    /// <summary>
    /// Interaction logic for AmplifierSetupReadonlyView.xaml
    /// </summary>
    public partial class AmplifierSetupReadonlyView : UserControl
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof (AmplifierSetupReadonlyView));

        public AmplifierSetupReadonlyView()
        {
            InitializeComponent();
        }


        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            try
            {
                // Only DataContext changes matter here; all other dependency properties go
                // straight to the base call.
                if (e.Property == DataContextProperty)
                {
                    // When the DataContext is cleared, the handler is detached from the previous
                    // view model.
                    if (e.NewValue == null && e.OldValue != null)
                    {
                        var vm = ((e.OldValue as ExamInfoViewModel).AmplifierSetupReadonlyViewModel);
                        if (vm != null)
                            vm.PropertyChanged -= AmplifierSelectPropertyChanged;
                    }
                    else if (e.NewValue is ExamInfoViewModel)
                    {
                        var vm = ((e.NewValue as ExamInfoViewModel).AmplifierSetupReadonlyViewModel);
                        if (vm != null)
                        {
                            // Removing the handler before adding it means the handler is attached
                            // once, even if the same view model is assigned again.
                            vm.PropertyChanged -= AmplifierSelectPropertyChanged;
                            vm.PropertyChanged += AmplifierSelectPropertyChanged;
                        }
                    }
                }
         
            }
            catch (Exception exp)
            {
                // Subscription errors are logged and swallowed, so base.OnPropertyChanged below
                // still runs.
                _logger.Error("Failed in subscrbing to property changed in AmplifierSetupReview", exp);
            }
            base.OnPropertyChanged(e);
           
        }



        private void AmplifierSelectPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SelectedAmplifierSetupViewModel")
            {
                _CreateAmplifierView();
            }
        }
  
        private void _CreateAmplifierView()
        {
            try
            {



                Dispatcher.Invoke(() =>
                {
                    if (DataContext is ExamInfoViewModel)
                    {
                        var vm = DataContext as ExamInfoViewModel;
                        var amplifierSetupEditViewModel = vm.AmplifierSetupReadonlyViewModel;
                        if (vm != null)
                        {
                            var setupVm = amplifierSetupEditViewModel.SelectedAmplifierSetupViewModel;
                            if (setupVm == null)
                            {
                                PART_AmpSetup.Content = null;
                                return;
                            }
                            PART_AmpSetup.Content = setupVm.SetupViewControl;
                            // The hosted setup control is disabled, so the shown setup cannot be
                            // edited. When no setup is selected, the content is cleared and
                            // IsEnabled is left as it was.
                            PART_AmpSetup.IsEnabled = false;
                        }
                    }
                });
            }
            catch (Exception exp)
            {
                _logger.Error("Exception creating amplifier setup review view", exp);
                // The exception is logged and then rethrown to the code that raised the property
                // change.
                throw;
            }
        }
    }
}
