/*
 * Backs the settings screen by owning the layout and exam space view models and exposing save,
 * discard and apply commands. In config mode, Save writes the layout and the counts to the config
 * file. It then builds one new DisplayViewModel per known monitor id and hands the list to the
 * operator view model. Discard copies the stored counts back into the layout view model.
 */
using ralvaTra.Monitoring.CentralMonitor.ViewModels.Config;
using Toolbox.Utils;

namespace ralvaTra.Monitoring.CentralMonitor.ViewModels.Settings
{


    public class SettingsViewModel : CentralMonitorViewModelBase
    {
        public LayoutSettingsViewModel LayoutSettingsViewModel { get; set; }

        private ExamSpaceViewModel _examSpaceViewModel;
        public ExamSpaceViewModel ExamSpaceViewModel
        {
            get => _examSpaceViewModel;
            set 
            {
                _examSpaceViewModel = value;
                _OnSendPropertyChanged("ExamSpaceViewModel");
            }
        }

        public Command SaveCommand { get; set; }
        public Command DiscardCommand { get; set; }
        public Command ApplyCommand { get; set; }

        public SettingsViewModel(MainViewModel mainViewModel) : base(mainViewModel)
        {
            LayoutSettingsViewModel = new LayoutSettingsViewModel(mainViewModel);
            ExamSpaceViewModel = new ExamSpaceViewModel(mainViewModel);

            // Every command can always execute.
            SaveCommand = new Command(() => true, _ExecuteSave);
            DiscardCommand = new Command(() => true, _ExecuteDiscard);
            ApplyCommand = new Command(() => true, _ExecuteApply);
        }

        void _ExecuteSave()
        {
            if (MainViewModel.Config.IsConfig)
            {
                // Cells are saved before the counts. Each count goes through Set, which opens and
                // saves the file once per key.
                MainViewModel.Config.SaveMonitorsSection(LayoutSettingsViewModel.Monitors);
                MainViewModel.Config.Set(ConfigHelper.MonitorsCount, LayoutSettingsViewModel.MonitorsCount.ToString());
                MainViewModel.Config.Set(ConfigHelper.NumberOfPanelsPerScreen, LayoutSettingsViewModel.PanelsCount.ToString());
            }

            System.Collections.Generic.List<CentralMonitor.DisplayViewModel> displays = new System.Collections.Generic.List<CentralMonitor.DisplayViewModel>();
            // Each new display reads its cells from config in its constructor. After a successful
            // save the cached cells were cleared, so they are reloaded from the file just written.
            foreach (string monitorUID in Utils.MonitorsHelper.UIDs)
            {
                displays.Add(new CentralMonitor.DisplayViewModel(MainViewModel, monitorUID));
            }
            MainViewModel.OperatorViewModel.Displays = displays;
        }

        void _ExecuteDiscard()
        {
            // Reassigning runs the setters, which rebuild the monitors and their panel counts. The
            // cell assignments are copied from the current list rather than reloaded from the
            // file.
            LayoutSettingsViewModel.MonitorsCount = MainViewModel.Config.MonitorsCount;
            LayoutSettingsViewModel.PanelsCount = MainViewModel.Config.PanelsPerScreenCount;
        }

        void _ExecuteApply() { 
        
        }

        public override void Dispose()
        {
            LayoutSettingsViewModel?.Dispose();
            ExamSpaceViewModel?.Dispose();
        }
    }
}
