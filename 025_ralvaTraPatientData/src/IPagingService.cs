/*
 * Declares four settable selection flags, one each for the schedule, import, progress and patient
 * list views.
 */
namespace ralvaTra.Patient.Data
{
    public interface IPagingService
    {
        bool IsScheduleViewSelected { get; set; }
        bool IsImportViewSelected { get; set; }
        bool IsProgressViewSelected { get; set; }
        bool IsPatientListViewSelected { get; set; }
    }   
}
