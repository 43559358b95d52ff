/*
 * Duplex WCF contract through which local clients update exams, advance their workflow state and
 * request access, and receive ILocalServiceCallback calls. Because SessionMode is Required, only a
 * binding that supports sessions can host it.
 */
using System;
using System.ServiceModel;
using System.Runtime.InteropServices;

namespace ralvaTra.Patient.Extensions
{
	//
	// the hosted service by Patient app
	//
	[ServiceContract(SessionMode = SessionMode.Required, CallbackContract = typeof(ILocalServiceCallback))]
	[ComVisible(false)]
	public interface ILocalPatientAppInfo
	{
		[OperationContract]
		void UpdateExamInfo(ExamInfo info);

		[OperationContract]
		void MoveExamToNextWorkflowState(Guid examId);

		[OperationContract]
		AccessInfo RequestAccessInfo(Guid examId, int requestedAccessLevel, AccessApplicationTypes type);
	}
}
