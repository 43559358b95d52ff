using System;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.ViewModels;
using Toolbox.Utils;

namespace ralvaTra.Signum.ViewModels
{
    /// <summary>
    /// Header of an open exam's tab (IExamContainerService.OpenExam takes it as header data
    /// context).
    /// </summary>
    public class ExamInfoViewModel : SignumViewModelBase
    {
        public ExamInfoViewModel(ReaderStateManager state, IPatientData data, PatientStateManager patientState)
            : base(state, data, patientState)
        {
            AmplifierSetupReadonlyViewModel = new AmplifierSetupEditViewModel(state);
            // The opened exam's recorded setup (the review display's suppliers are open by then).
            state.ExamOpened += () => AmplifierSetupReadonlyViewModel.SelectedAmplifierSetup = state.ReviewDisplay?.InfoManager?.AmplifierSetupCollection?.GetAmplifierSetup(DateTime.Now);
        }

        protected string _ExamInfoText;

        public ExamViewModel ExamViewModel { get; private set; }

        /// <summary>The exam's amplifier setup, shown read-only next to the demographics.</summary>
        public AmplifierSetupEditViewModel AmplifierSetupReadonlyViewModel { get; set; }

        private Command _closeDemographicsViewCommand;

        /// <summary>Leaves the demographics view for the trace view.</summary>
        public Command CloseDemographicsViewCommand
        {
            get { return _closeDemographicsViewCommand ?? (_closeDemographicsViewCommand = new Command(() => true, () => State.CurrentView = ralvaTra.Signum.Data.SignumView.Trace)); }
        }

        public PatientViewModel PatientViewModel { get; private set; }

        /// <summary>
        /// With child view models (used by the standalone reader): they are created, made
        /// read-only when readOnly is set, and filled from the current exam.
        /// </summary>
        public ExamInfoViewModel(ReaderStateManager state, IPatientData data, PatientStateManager patientState, bool readOnly)
            : this(state, data, patientState)
        {
            ExamViewModel = _CreateExamViewModel();
            PatientViewModel = _CreatePatientViewModel();
            if (readOnly)
                _SetChildViewModelsReadOnly();
            if (state.CurrentExam != null)
                _PopulateExam(state.CurrentExam);
        }

        public virtual string ExamAndPatientInfoText
        {
            get { return _ExamInfoText; }
        }

        protected virtual ExamViewModel _CreateExamViewModel()
        {
            return new ExamViewModel(_PatientData, _PatientState);
        }

        protected virtual PatientViewModel _CreatePatientViewModel()
        {
            return new PatientViewModel(_PatientData, _PatientState);
        }

        protected virtual void _SetChildViewModelsReadOnly()
        {
            ExamViewModel.IsReadOnly = true;
            PatientViewModel.IsReadOnly = true;
        }

        protected virtual void _PopulateExam(Exam currentExam)
        {
            ExamViewModel.Exam = currentExam;
        }
    }

    /// <summary>
    /// Exam toolbar of the reader.
    /// </summary>
    public class ExamToolbarViewModel : SignumViewModelBase
    {
        public ExamToolbarViewModel(ReaderStateManager state, PatientStateManager patientState)
            : base(state, patientState)
        {
            ImportCommand = new Command(_CanImport, _ExecuteImport);
        }

        /// <summary>
        /// Hands the review's prune marks back to the program that opened it (preview only).
        /// </summary>
        public Command ImportCommand { get; private set; }

        protected virtual bool _CanImport()
        {
            return false;
        }

        protected virtual void _ExecuteImport()
        {
        }
    }

    /// <summary>
    /// Exam toolbar of the reader that scales with the window.
    /// </summary>
    public class ExamToolbarScalableViewModel : SignumViewModelBase
    {
        public ExamToolbarScalableViewModel(ReaderStateManager state, PatientStateManager patientState)
            : base(state, patientState)
        {
            ImportCommand = new Command(_CanImport, _ExecuteImport);
        }

        private bool _isAddTracesPopupOpen;

        public bool IsAddTracesPopupOpen
        {
            get { return _isAddTracesPopupOpen; }
            set { _isAddTracesPopupOpen = value; _SendPropertyChanged("IsAddTracesPopupOpen"); }
        }

        /// <summary>
        /// Hands the review's prune marks back to the program that opened it (preview only).
        /// </summary>
        public Command ImportCommand { get; private set; }

        protected virtual bool _CanImport()
        {
            return false;
        }

        protected virtual void _ExecuteImport()
        {
        }
    }

    /// <summary>
    /// Measurement tools of the toolbars.
    /// </summary>
    public class MeasurementToolsViewModel : SignumViewModelBase
    {
        public MeasurementToolsViewModel(SignumStateManager state)
            : base(state)
        {
        }

        public event System.EventHandler<MeasurementToolEventArgs> MeasurementToolSelected;
    }
}
