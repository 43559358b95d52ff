/*
 * Creates a notes editor that shares the main view model's data source, patient state and
 * recorder, and keeps its exam in step from two sources. One is the exam selected for recording,
 * while a user is logged in; the other is the recorder's exam, during power-loss recovery of a
 * started local recording. Both handlers are attached once the main view model has loaded.
 */
using ralvaTra.Acquire.ViewModels.Logics;
using ralvaTra.Patient.Extensions;
using System.ComponentModel;
using Toolbox.Utils;

namespace ralvaTra.Acquire.ViewModels.Routine
{
    public class RoutineFENVEZAToolbarViewModel : FENVEZAToolbarViewModel
    {
        public RoutineFENVEZAToolbarViewModel(MainViewModel main, RecorderProxy recorder) : base(main,recorder)
        {
            EditNotesViewModel = new EditNotesViewModel(main.DataSource, main.PatientState, recorder);
        }

        private void _SelectPatientViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(SelectPatientViewModel.SelectedExamToRecord))
            {
                if (MainViewModel?.LoginViewModel?.IsLoggedIn == true)
                {
                    // A null selection passes null, which clears the editor's exam and draft.
                    EditNotesViewModel.SetExamFromExamID(MainViewModel?.OperatorViewModel?.SelectPatientViewModel?.SelectedExamToRecord?.ExamId);
                }
            }
        }

        protected override void _MainViewModelLoaded()
        {
            // Removing before adding keeps each handler attached only once even if loading happens
            // again.
            MainViewModel.OperatorViewModel.SelectPatientViewModel.PropertyChanged -= _SelectPatientViewModelPropertyChanged;
            MainViewModel.OperatorViewModel.SelectPatientViewModel.PropertyChanged += _SelectPatientViewModelPropertyChanged;
            RecorderProxy.PropertyChanged -= _RecorderProxyPropertyChanged;
            RecorderProxy.PropertyChanged += _RecorderProxyPropertyChanged;
            base._MainViewModelLoaded();
        }

        private void _RecorderProxyPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Remote proxies are excluded, so only a local recorder recovering from power loss
            // drives the notes editor.
            if (State.IsLoggedIn && e.PropertyName == nameof(RecorderProxy.Exam) 
                && RecorderProxy.HasStartedRecording && RecorderProxy.ShouldBePowerLossRecovery && !RecorderProxy.IsRemoteProxy)
            {
                    EditNotesViewModel.SetExamFromExamID(RecorderProxy.Exam?.ExamId);
            }
        }

        public EditNotesViewModel EditNotesViewModel { get; set; }
        public override void Dispose()
        {
            MainViewModel.OperatorViewModel.SelectPatientViewModel.PropertyChanged -= _SelectPatientViewModelPropertyChanged;
            base.Dispose();
        }
    }
}
