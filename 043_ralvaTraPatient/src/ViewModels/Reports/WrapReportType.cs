/*
 * Adapts a ReportTypeCommonViewModel to IAddSomething so the same add dialog creates a new report
 * type, with the chosen type serving as its base and the entered text as its name.
 */
using ralvaTra.Patient.Data;
using ralvaTra.Patient.ViewModels.Admin.Report;

namespace ralvaTra.Patient.ViewModels.Reports
{
    public class WrapReportType : IAddSomething
    {
        private ReportTypeCommonViewModel _model;
        public WrapReportType(ReportTypeCommonViewModel model)
        {
            _model = model;
        }

        public ReportType[] GetReportTypes()
        {
            return _model.ReportTypes;
        }

        /// <summary>
        /// NewReportType takes the name first and the base type second, the reverse of this
        /// method's parameter order.
        /// </summary>
        public void Add(ralvaTra.Patient.Data.ReportType type, string name)
        {
            _model.NewReportType(name, type);
        }

        public string GetReportTypeComboLabel()
        {
            return Localization.Strings.BasedOnReportTypeString;
        }

        public string GetNewLabel()
        {
            return Localization.Strings.NameString;
        }
    }
}
