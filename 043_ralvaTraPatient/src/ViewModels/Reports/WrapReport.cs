/*
 * Adapts a ReportsListViewModel to IAddSomething so the add dialog can create reports. The type
 * list comes from that view model, an add calls AddReport with the chosen type and the entered
 * name, and the labels are the report-type and report-name strings.
 */
using System;
using ralvaTra.Patient.Data;

namespace ralvaTra.Patient.ViewModels.Reports
{
    /// <summary>
    /// Wrapper for a Report model
    /// </summary>
    public class WrapReport : IAddSomething
    {
        private ReportsListViewModel _model;
        public WrapReport(ReportsListViewModel model)
        {
            _model = model;
        }

        public ReportType[] GetReportTypes()
        {
            return _model.ReportTypes;
        }

        public void Add(ReportType type, String name)
        {
            _model.AddReport(type, name);
        }

        public string GetReportTypeComboLabel()
        {
            return Localization.Strings.ReportTypeString;
        }

        public string GetNewLabel()
        {
            return Localization.Strings.ReportNameString;
        }
    }
}
