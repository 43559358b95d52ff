/*
 * Hosts the admin report screen. The constructor builds one ReportState and hands that same
 * instance to the edit, XAML, XPS and common report-type child view models, so a selection made
 * through one is seen by the others; the field view model is built without it. The parent itself
 * tracks the selected report section, reads the section list from the shared patient state, and
 * exposes the report type chosen in ReportState.
 */
namespace ralvaTra.Patient.ViewModels.Admin {
    public class ReportViewModel : PatientViewModelBase {
        private ralvaTra.Patient.ViewModels.Admin.Report.ReportState _reportState;
        private ralvaTra.Patient.Data.ReportSection _selectedReportSection;

        public ralvaTra.Patient.ViewModels.Admin.Report.ReportEditViewModel ReportEditViewModel { get; private set; }

        public ralvaTra.Patient.ViewModels.Admin.Report.ReportXPSViewModel ReportXPSViewModel { get; private set; }

        public ralvaTra.Patient.ViewModels.Admin.Report.ReportXamlViewModel ReportXamlViewModel { get; private set; }

        public ralvaTra.Patient.ViewModels.Admin.Report.ReportFieldViewModel ReportFieldViewModel { get; private set; }

        public ralvaTra.Patient.ViewModels.Admin.Report.ReportTypeCommonViewModel ReportTypeCommonViewModel { get; private set; }

        public ReportViewModel(ralvaTra.Patient.Data.IPatientData source, PatientStateManager state) : base(source, state, true) {
            // Must be created before the child view models below, which take it as a constructor
            // argument; moving it after them would hand them null.
            this._reportState = new ralvaTra.Patient.ViewModels.Admin.Report.ReportState(source, state);
            this.ReportEditViewModel = new ralvaTra.Patient.ViewModels.Admin.Report.ReportEditViewModel(source, state, this._reportState);
            this.ReportXamlViewModel = new ralvaTra.Patient.ViewModels.Admin.Report.ReportXamlViewModel(source, state, this._reportState);
            this.ReportXPSViewModel = new ralvaTra.Patient.ViewModels.Admin.Report.ReportXPSViewModel(source, state, this._reportState);
            this.ReportFieldViewModel = new ralvaTra.Patient.ViewModels.Admin.Report.ReportFieldViewModel(source, state);
            this.ReportTypeCommonViewModel = new ralvaTra.Patient.ViewModels.Admin.Report.ReportTypeCommonViewModel(source, state, this._reportState);
        }

        public ralvaTra.Patient.Data.ReportSection SelectedReportSection {
            get {
                return this._selectedReportSection;
            }
            set {
                // Identity, not equality, decides here: assigning the same instance again raises
                // nothing, but a different instance with equal contents still notifies.
                if ((object.ReferenceEquals(value, this._selectedReportSection) == true)) {
                    return;
                }
                this._selectedReportSection = value;
                this._SendPropertyChanged("SelectedReportSection");
                // ReportFields is tied to the selected section, so bindings on it are told to
                // re-read as well.
                this._SendPropertyChanged("ReportFields");
            }
        }

        public ralvaTra.Patient.Data.ReportSection[] ReportSections {
            get {
                // Read through on every get, with no caching and no change notification raised
                // here.
                return this.State.ReportSections;
            }
        }

        public ralvaTra.Patient.Data.ReportType SelectedReportType {
            get {
                return this._reportState.SelectedReportType;
            }
        }

        protected override void _StaticDataRefreshed(RefreshHint hint) {
        }
    }
}
