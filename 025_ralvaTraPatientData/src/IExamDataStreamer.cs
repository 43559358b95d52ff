/*
 * WCF service contract for exam data transfers that are started from import info and then queried,
 * paused, resumed or cancelled by a Guid access code.
 */
using ralvaTra.Patient.Extensions;
using System;
using System.ServiceModel;

namespace ralvaTra.Patient.Data
{
    /// <summary>
    /// SessionMode.Required makes WCF reject any binding without sessions, so one proxy's calls run
    /// in one session.
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.Required)]
    public interface IExamDataStreamer
    {
        /// <summary>
        /// Both transfer methods take the same import info: this one gets a recorder server
        /// address, the next a file stream server address, each with its identity.
        /// </summary>
        [OperationContract]
        void TransferData(ExamDataImportInfo info, string recorderServerAddress, string recorderServerIdentity);

        [OperationContract]
        void TransferDataByteWise(ExamDataImportInfo info, string fileStreamServerAddress, string fileStreamServerIdentity);

        [OperationContract]
        ExamDataStreamerJobStatus GetJobStatus(Guid accessCode);

        [OperationContract]
        ExamDataStreamerJobStatus[] GetJobStatuses();

        [OperationContract]
        void TogglePause(Guid accessCode);

        [OperationContract]
        void Cancel(Guid accessCode);

        [OperationContract]
        void Ping();

        [OperationContract]
        void ResumeTransfer(Guid accessCode);

        [OperationContract]
        bool IsTransferringExam(Guid examId);

        /// <summary>
        /// Batch form of the check above, taking an exam id array and returning a bool array.
        /// </summary>
        [OperationContract]
        bool[] IsTransferringExams(Guid[] examIds);

        [OperationContract]
        void ResetServiceAndClean();

    }
}
