/*
 * Lets the user find a patient by example and pick one along with its visit. Patient holds the
 * search fields, and ExecuteSearchPatient passes it as the filter to GetPatients, putting the
 * matches in Patients. Setting SelectedPatient looks up that patient's first visit and hands it to
 * both SelectedPatientVisit and PermissionViewModel. Data-source failures are stored in Error and
 * do not propagate.
 */
using System;
using System.Linq;
using ralvaTra.Patient.Data;
using Toolbox.Utils;

namespace ralvaTra.Patient.ViewModels
{
    using Patient = ralvaTra.Patient.Data.Patient;

    /// <summary>
    /// Finds and selects a patient: Patient is the search form, Patients the matches,
    /// SelectedPatient the chosen one and SelectedPatientVisit its visit, whose permissions
    /// PermissionViewModel shows.
    /// </summary>
    public class EditPatientViewModel : PatientViewModelBase
    {
        public EditPatientViewModel(IPatientData source, PatientStateManager state) : base(source, state, true)
        {
            PermissionViewModel = new PermissionViewModel(source, state);
            Patient = new Patient();
            _SubscribeToRefreshProperty();
        }

        public PermissionViewModel PermissionViewModel { get; private set; }

        /// <summary>
        /// Raised when Patient (the search form) is replaced or one of its fields changes.
        /// </summary>
        public event EventHandler PatientChanged;

        private Patient _patient;
        public Patient Patient
        {
            get { return _patient; }
            set
            {
                // The handler is removed from the outgoing form first, so a replaced Patient can
                // no longer raise PatientChanged.
                if (_patient != null)
                    _patient.PropertyChanged -= _OnPatientPropertyChanged;
                _patient = value;
                if (_patient != null)
                    _patient.PropertyChanged += _OnPatientPropertyChanged;
                _SendPropertyChanged("Patient");
                // Raised on every set, even when the same instance is assigned again or the new
                // value is null.
                PatientChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        private void _OnPatientPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            PatientChanged?.Invoke(this, EventArgs.Empty);
        }

        public Command SearchPatientCommand
        {
            // A new Command is built on each read, and it can always execute.
            get { return new Command(() => true, ExecuteSearchPatient); }
        }

        private Patient[] _patients;
        public Patient[] Patients
        {
            get { return _patients; }
            set { _patients = value; _SendPropertyChanged("Patients"); }
        }

        private Patient _selectedPatient;
        /// <summary>
        /// Choosing a patient selects its (single) visit and shows that visit's permissions.
        /// </summary>
        public virtual Patient SelectedPatient
        {
            get { return _selectedPatient; }
            set
            {
                _selectedPatient = value;
                _SendPropertyChanged("SelectedPatient");
                Visit visit = null;
                // A patient without an id gets no lookup and ends up with a null visit. An example
                // is a fresh search form.
                if (value != null && value.PatientId != Guid.Empty)
                {
                    try
                    {
                        // Both flags are false, and only the first visit returned is kept. A null
                        // or empty result gives a null visit.
                        visit = _PatientDataSource.GetVisitFromPatient(value, false, false)?.FirstOrDefault();
                    }
                    catch (Exception e)
                    {
                        // After a failure, visit is still null, so the old visit and its
                        // permissions are cleared below rather than kept.
                        Error = e;
                    }
                }
                SelectedPatientVisit = visit;
                PermissionViewModel.Visit = visit;
            }
        }

        private Visit _selectedPatientVisit;
        public Visit SelectedPatientVisit
        {
            get { return _selectedPatientVisit; }
            set { _selectedPatientVisit = value; _SendPropertyChanged("SelectedPatientVisit"); }
        }

        /// <summary>
        /// Saves the edited patient (Patient).
        /// </summary>
        public virtual void ExecuteSavePatient()
        {
            try
            {
                _PatientDataSource.UpdatePatient(Patient);
            }
            catch (Exception e)
            {
                Error = e;
            }
        }

        public void SelectPatientAndVisitVisit(Patient patient, Visit visit)
        {
            // Sets the field directly so the setter's visit lookup is skipped. The caller's visit
            // is used as given, even if it is not the patient's first one.
            _selectedPatient = patient;
            _SendPropertyChanged("SelectedPatient");
            SelectedPatientVisit = visit;
            PermissionViewModel.Visit = visit;
        }

        /// <summary>
        /// Searches with the fields filled in on Patient.
        /// </summary>
        public void ExecuteSearchPatient()
        {
            try
            {
                // Without a search form, the result is an empty array and the data source is not
                // called.
                Patients = Patient == null ? new Patient[0] : _PatientDataSource.GetPatients(Patient);
            }
            catch (Exception e)
            {
                Error = e;
            }
        }

        public void ExecuteClear()
        {
            // Resetting the selection last also clears SelectedPatientVisit and
            // PermissionViewModel.Visit through the SelectedPatient setter.
            Patient = new Patient();
            Patients = null;
            SelectedPatient = null;
        }

        /// <summary>
        /// Refresh hints are ignored here, so this view model keeps its current search and
        /// selection.
        /// </summary>
        protected override void _RefreshProperty(Extensions.LocalServiceHint hint, Guid uniqueId)
        {
        }
    }
}
