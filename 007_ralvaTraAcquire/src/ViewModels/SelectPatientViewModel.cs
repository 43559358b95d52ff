using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ralvaTra.Acquire.ViewModels.Logics;
using ralvaTra.Localization;
using ralvaTra.Patient.Data;
using Toolbox.Utils;

namespace ralvaTra.Acquire.ViewModels
{
    /// <summary>
    /// The patient, visit and exam a recording is made for.
    /// </summary>
    public class PatientToRecord
    {
        public ralvaTra.Patient.Data.Patient PatientInfo { get; set; }
        public Visit VisitInfo { get; set; }
        public Exam ExamInfo { get; set; }
    }

    /// <summary>
    /// Chooses what is recorded: one of the exams waiting on this computer's bed, or a quick patient.
    /// </summary>
    public class SelectPatientViewModel : RecorderViewModelBase
    {
        private ExamPatientView _selectedExamToRecord;
        private PatientToRecord _selectedPatient;
        private bool _quickPatientAllowed;
        private bool _ignoreRefresh;

        public SelectPatientViewModel(MainViewModel main, RecorderProxy recorder) : base(main, recorder)
        {
            ExamsToRecord = new ObservableCollection<ExamPatientView>();
            RefreshPatientListCommand = new Command(() => !_ignoreRefresh, ExecuteRefreshPatientList);
            CreateQuickPatientCommand = new Command(() => QuickPatientAllowed && MainViewModel.LoginViewModel.IsLoggedIn, CreateQuickPatient);
            SearchPatientCommand = new Command(() => MainViewModel.LoginViewModel.IsLoggedIn, ExecuteSearchPatient);
        }

        public ObservableCollection<ExamPatientView> ExamsToRecord { get; private set; }

        public IEnumerable<string> EnterPatientAvailablePatients { get; private set; }

        public Command RefreshPatientListCommand { get; private set; }

        public Command CreateQuickPatientCommand { get; private set; }

        public Command SearchPatientCommand { get; private set; }

        public bool QuickPatientAllowed
        {
            get { return _quickPatientAllowed; }
            set { _quickPatientAllowed = value; _SendPropertyChanged(nameof(QuickPatientAllowed)); }
        }

        /// <summary>
        /// Selecting an exam loads its exam, visit and patient as the patient to record.
        /// </summary>
        public ExamPatientView SelectedExamToRecord
        {
            get { return _selectedExamToRecord; }
            set
            {
                _selectedExamToRecord = value;
                if (value != null)
                {
                    var exam = MainViewModel.DataSource.GetExam(value.ExamId);
                    var visit = MainViewModel.DataSource.GetVisit(exam.VisitId);
                    SelectedPatient = new PatientToRecord { ExamInfo = exam, VisitInfo = visit, PatientInfo = MainViewModel.DataSource.GetPatient(visit.PatientId) };
                }
                _SendPropertyChanged(nameof(SelectedExamToRecord));
            }
        }

        public PatientToRecord SelectedPatient
        {
            get { return _selectedPatient; }
            set { _selectedPatient = value; _SendPropertyChanged(nameof(SelectedPatient)); }
        }

        /// <summary>
        /// While a recording starts the list is not refreshed, so the selection stays.
        /// </summary>
        public void SetIgnoreRefresh(bool ignore)
        {
            _ignoreRefresh = ignore;
        }

        /// <summary>
        /// Lists the exams of this computer's bed that are initiated up to recording.
        /// </summary>
        public void ExecuteRefreshPatientList()
        {
            if (_ignoreRefresh || !MainViewModel.LoginViewModel.IsLoggedIn)
                return;
            try
            {
                var filter = new ExamFilter
                {
                    BedId = MainViewModel.PatientState.GetCurrentComputerBed()?.BedId,
                    FixedWorkflowStateIdFrom = FixedWorkflowStates.Initiated,
                    FixedWorkflowStateIdTo = FixedWorkflowStates.Recording,
                    IncludeArchived = false
                };
                var exams = MainViewModel.DataSource.FindExams(filter);
                lock (ExamsToRecord)
                {
                    ExamsToRecord.Clear();
                    foreach (var exam in exams)
                        ExamsToRecord.Add(exam);
                }
            }
            catch (Exception ex)
            {
                MainViewModel.Error = ex;
            }
        }

        /// <summary>
        /// Creates a patient with a visit and an exam on this computer's bed; its identification must be updated later.
        /// </summary>
        public void CreateQuickPatient()
        {
            var state = MainViewModel.PatientState;
            var patient = new ralvaTra.Patient.Data.Patient { PatientId = Guid.NewGuid(), Id = Strings.QuickPatientIdMustBeUpdatedString, LastName = Strings.QuickPatientString };
            var visit = new Visit { VisitId = Guid.NewGuid(), PatientId = patient.PatientId, Archived = false };
            var exam = new Exam
            {
                ExamId = Guid.NewGuid(),
                VisitId = visit.VisitId,
                Id = Strings.QuickPatientIdMustBeUpdatedString,
                ExamType = state.DefaultExamType,
                Bed = state.GetCurrentComputerBed(),
                ScheduledDate = DateTime.Now,
                AssignedTo = state.Users.Single(u => u.UserId == state.LoginViewModel.LoggedInUser.UserId)
            };
            MainViewModel.DataSource.InsertPatient(patient);
            MainViewModel.DataSource.InsertExam2(patient, visit, exam);
            _selectedExamToRecord = null;
            SelectedPatient = new PatientToRecord { PatientInfo = patient, VisitInfo = visit, ExamInfo = exam };
        }

        /// <summary>
        /// Fills EnterPatientAvailablePatients with the ids of the patients whose id matches the entered text.
        /// </summary>
        public void ExecuteSearchPatient(object text)
        {
            EnterPatientAvailablePatients = MainViewModel.DataSource.GetPatients(new ralvaTra.Patient.Data.Patient { Id = text as string }).Select(p => p.Id).ToList();
        }
    }
}
