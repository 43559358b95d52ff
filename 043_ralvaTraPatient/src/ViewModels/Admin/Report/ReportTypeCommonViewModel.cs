using System;
using ralvaTra.Patient.Data;

namespace ralvaTra.Patient.ViewModels.Admin.Report
{
    /// <summary>
    /// What the report administration's tabs share: the report types and creating a new one from
    /// an existing type's template.
    /// </summary>
    public class ReportTypeCommonViewModel : PatientViewModelBase
    {
        private readonly ReportState _reportState;
        private bool _isNativeReportType;

        public ReportTypeCommonViewModel(IPatientData source, PatientStateManager state, ReportState reportState) : base(source, state, true)
        {
            _reportState = reportState;
        }

        public ReportType[] ReportTypes => State.ReportTypes;

        public bool IsNativeReportType
        {
            get { return _isNativeReportType; }
            set { _isNativeReportType = value; _SendPropertyChanged("IsNativeReportType"); }
        }

        /// <summary>
        /// Inserts a report type named name with basedOn's template and kind, then selects it.
        /// </summary>
        public void NewReportType(string name, ReportType basedOn)
        {
            try
            {
                var reportType = ReportType.CreateReportType(Guid.NewGuid(), name, DateTime.Now, basedOn.IsExternal);
                reportType.IsWordOnly = basedOn.IsWordOnly;
                reportType.ReportFileType = basedOn.ReportFileType;
                reportType.Template = _PatientDataSource.GetReportTypeTemplate(basedOn.ReportTypeId);
                _PatientDataSource.InsertReportType(reportType);
                State.RefreshStaticData(RefreshHint.ReportTypes);
                _SendPropertyChanged("ReportTypes");
                _reportState.SelectedReportType = Array.Find(State.ReportTypes, t => t.ReportTypeId == reportType.ReportTypeId);
            }
            catch (Exception e)
            {
                State.Error = e;
            }
        }
    }
}
