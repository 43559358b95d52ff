/*
 * COM-visible API of the patient application. It creates, reads, updates and deletes patient,
 * visit, exam, document and report records by Guid, steps exams through their workflow, and
 * resolves exam paths and the current user's details.
 */
using System;
using System.ServiceModel;
using System.Runtime.InteropServices;

namespace ralvaTra.Patient.Extensions
{
	/// <summary>
	/// COM clients bind to this interface by its fixed GUID and by member order. Changing either
	/// breaks existing callers, so add new members only at the end.
	/// </summary>
	[ComVisible(true)]
	[GuidAttribute("3E2D0624-7247-430F-AA7C-C2E069383900")]
    public interface IPatientAppInfo
	{
		AccessInfo RequestAccessInfo(Guid examId, int requestedAccessLevel, AccessApplicationTypes accessApplicationType);	// not supporting relations yet

        Guid NewPatientInfo(IPatientInfo patient);

        IPatientInfo GetPatientInfo(Guid patientId);
        
        void UpdatePatientInfo(IPatientInfo patient);

        void UpdateVisitInfo( IVisitInfo visit);

        IVisitInfo GetVisitInfo(Guid visitId);

        Guid NewExamInfo(Guid visitId, IExamInfo exam);

        IExamInfo GetExamInfo(Guid examId);

        void DeleteExamInfo(Guid examId);

        void UpdateExamInfo( IExamInfo exam);

        /// <summary>
        /// Next and Previous move the exam one workflow step forward or back.
        /// </summary>
        void MoveExamToNextWorkflowState(Guid examId);

        void MoveExamToPreviousWorkflowState( Guid examId);

        IUserInfo GetUserInfo();

        string GetExamWorkAreaInfo(Guid examId);

        string GetFullExamPathInfo(Guid examId);

        [OperationContract]
		IDocumentList GetDocumentsInfos(Guid examId);

        Guid NewDocumentInfo(Guid examId, IDocumentInfo document);

        void DeleteDocumentInfo(Guid documentId);

        void UpdateDocumentInfo(IDocumentInfo document);

        void UploadDocumentInfo(Guid documentId, string strDocument);

        Guid NewReportInfo(Guid examId, Guid reportType);
        
        void EditReportInfo(Guid reportId);
        
        void SetLocalExamPathInfo(Guid examId, string examName);
        
        void SetWorkAreaExamPathInfo(Guid examId, string examName);

        void DeleteReportInfo(Guid reportId);
    }
}
