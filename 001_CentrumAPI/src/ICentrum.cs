/*
 * Declares the operations a client uses against the central store: patient lookup and
 * registration, exam listing and scheduling, annotations, users, reports, workflow states, beds
 * and export. Exams are keyed by Guid, so a caller typically gets an ExamId from GetExamData
 * before asking for that exam's annotations, reports or workflow states.
 */
using ralvaTra.Patient.ViewModels;
using ralvaTra.Signum.ViewModels;

namespace CentrumAPI
{
    public interface ICentrum
    {
        PatientData[] GetAllPatients();

        PatientData[] GetAllPatients(System.DateTime changedAfter);

        PatientData[] FindPatient(PatientData filter);

        int RegisterPatient(PatientData newPatient);

        /// <summary>
        /// workflowStateId is nullable, so callers may pass no workflow state.
        /// </summary>
        ExamData[] GetExamData(System.Guid patientId, System.Guid? workflowStateId);

        AnnotationData[] GetAnnotations(System.Guid examId);

        UserData GetUserByUserId(System.Guid userId);

        UserData GetUserByUsername(string username);

        void MoveToNextWorkflowState(System.Guid examId);

        ReportData[] GetAllReports(System.Guid examId);

        /// <summary>
        /// Takes a ReportId from GetAllReports and returns the report content as raw bytes.
        /// </summary>
        byte[] GetReportData(System.Guid reportId);

        WorkflowStateData[] GetAllWorkflowStates(System.Guid examId);

        BedData[] GetAllExamBeds();

        void ScheduleNewExam(System.Guid existingPatientId, ExamData newExam);

        void ScheduleNewExamForNewPatient(PatientData newPatient, ExamData newExam);

        /// <summary>
        /// Progress and completion are reported through the two callbacks, not a return value.
        /// </summary>
        void ExportExam(System.Guid examId, string destLocation, string password, bool includeVideo, bool includeAttachments, bool anonimize, System.Guid fileformatId, System.Action exportCompleteCallback, System.Action<double> taskUpdatedCallback);
    }


}
