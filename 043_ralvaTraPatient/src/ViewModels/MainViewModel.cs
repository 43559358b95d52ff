/*
 * Keeps one of four main views selected, stored as the name of its flag property in _selectedView.
 * Setting a flag to true selects that view and raises change notifications for all four flags.
 * Setting one to false does nothing, so the only way to leave a view is to select another.
 */
using ralvaTra.Patient.Data;

namespace ralvaTra.Patient.ViewModels
{
    /// <summary>
    /// The main window's view model (also the IPagingService): one flag for each main view;
    /// setting a flag selects that view and clears the others.
    /// </summary>
    public class MainViewModel : PatientViewModelBase, IPagingService
    {
        /// <summary>
        /// Starts on the patient list. Using nameof keeps the stored names equal to the names each
        /// getter compares against.
        /// </summary>
        string _selectedView = nameof(IsPatientListViewSelected);

        public MainViewModel(IPatientData source, PatientStateManager state)
            : base(source, state)
        {
        }

        public bool IsScheduleViewSelected { get { return _selectedView == nameof(IsScheduleViewSelected); } set { _Select(nameof(IsScheduleViewSelected), value); } }
        public bool IsImportViewSelected { get { return _selectedView == nameof(IsImportViewSelected); } set { _Select(nameof(IsImportViewSelected), value); } }
        public bool IsProgressViewSelected { get { return _selectedView == nameof(IsProgressViewSelected); } set { _Select(nameof(IsProgressViewSelected), value); } }
        public bool IsPatientListViewSelected { get { return _selectedView == nameof(IsPatientListViewSelected); } set { _Select(nameof(IsPatientListViewSelected), value); } }

        void _Select(string view, bool value)
        {
            // Ignoring false keeps one view selected; for example, unchecking IsImportViewSelected
            // leaves it selected. Selecting the current view again raises nothing.
            if (!value || _selectedView == view)
                return;
            _selectedView = view;
            // All four are announced because the new view turns true and the previous one turns
            // false.
            _SendPropertyChanged(nameof(IsScheduleViewSelected));
            _SendPropertyChanged(nameof(IsImportViewSelected));
            _SendPropertyChanged(nameof(IsProgressViewSelected));
            _SendPropertyChanged(nameof(IsPatientListViewSelected));
        }
    }
}
