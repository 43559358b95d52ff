using System;
using System.Windows;
using ralvaTra.Acquire.ViewModels;
using MainViewModel = ralvaTra.Acquire.ViewModels.MainViewModel;
using ralvaTra.Acquire.ViewModels.Routine;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.ViewModels;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.ViewModels;
using ralvaTra.Signum.ViewModels.Logics;

namespace ralvaTra.Acquire.Routine
{
    /// <summary>
    /// Recording-station main view model. It adds the routine review display to the state manager
    /// and adds the live FENVEZA display once the view has loaded.
    /// </summary>
    class RoutineMainViewModel : MainViewModel
    {
        public RoutineMainViewModel(IPatientData patientData, AcquirePatientStateManagerProxy patientState)
            : base(patientData, patientState)
        {
        }

        protected override void _CreateStateManager(IPatientData dataSource, ralvaTra.Patient.ViewModels.PatientStateManager patientState, Guid instanceId)
        {
            // ConfigCache is set in the initializer so that the state manager has it before
            // SetInterfaces or any view model reads it.
            State = new RoutineRecorderStateManager(dataSource, patientState, instanceId) { ConfigCache = (ConfigCacheProxy)Config };
            // The review display gets a 25-unit top and 10-unit bottom margin around its traces.
            State.SetInterfaces(new RoutineReviewDisplayViewModel(State, DataSource, PatientState) { TraceMargin = new Thickness(0, 25, 0, 10) });
            State.ViewModels.SettingsViewModel.IsAcquirePro = true;
            // The live FENVEZA display view model is only available after loading, so it is added from
            // the Loaded handler.
            Loaded += _MainLoaded;
        }

        private void _MainLoaded()
        {
            // OperatorViewModel or its FENVEZA view model may still be null here. In that case the
            // live display is simply not registered.
            AcquireOnlineDisplayViewModel fenvezaDisplayVM = OperatorViewModel?.FENVEZAViewModel?.DisplayViewModel;
            if (fenvezaDisplayVM != null)
            {
                State.SetInterfaces(fenvezaDisplayVM);
            }
        }

        protected override void _LoadSettings()
        {
            base._LoadSettings();
        }

        protected override void _SetFENVEZATabRecordingStartMode()
        {
            // Only the exact value "0" turns off start-recording mode. Any other value, including
            // null, turns it on.
            if (DataSource.GetParameterValue(Parameters.StartRecordingFENVEZAParameter) == "0")
            {
                OperatorViewModel.SetFENVEZATabRecordingStartMode(false);
                return;
            }
            OperatorViewModel.SetFENVEZATabRecordingStartMode(true);
        }
    }
}
