/*
 * Declares a report view service that opens new, shown or calculated reports by result id, and a
 * cancel, override or new-exam choice.
 */
using System;
using ralvaTra.Patient.Data;

namespace ralvaTra.Patient.ViewModels
{
    public interface IReportViewService
    {
        void New(Guid reportResultId, ReportsListViewModel listmodel, bool onlyWordReportType);
        void Show(Guid reportResultId, bool editMode, ReportsListViewModelBase listmodel);
        void Calculate(Guid reportResultId, ReportsListViewModel listmodel);
    }

    public enum OverrideNewCancelEnum
    { 
        Cancel,
        Override,
        NewExam
    }
}
