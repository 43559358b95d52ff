using ralvaTra.Patient.Data;

namespace ralvaTra.Patient.ViewModels
{
    /// <summary>
    /// The patient side of an import: the patient (and site) the imported exam goes to.
    /// </summary>
    public class ImportPatientViewModel : EditPatientViewModel
    {
        public ImportPatientViewModel(IPatientData source, PatientStateManager state, ImportExamViewModel importExamViewModel)
            : base(source, state)
        {
            ImportExamViewModel = importExamViewModel;
        }

        public ImportExamViewModel ImportExamViewModel { get; private set; }

        private Site _selectedSite;
        public Site SelectedSite
        {
            get { return _selectedSite; }
            set { _selectedSite = value; _SendPropertyChanged("SelectedSite"); }
        }
    }
}
