/*
 * WCF duplex contract that combines login, patient data and local app info operations and adds
 * client tasks: closing, file transfer jobs keyed by access code, imports, exports, reports,
 * remote access and cache clearing. Calls need a session, and the service calls back through
 * ILocalServiceCallback.
 */
using ralvaTra.Patient.Extensions;
using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace ralvaTra.Patient.Data
{
    /// <summary>
    /// CallbackContract makes the contract duplex, so a client must supply an ILocalServiceCallback
    /// implementation over a binding that supports callbacks.
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.Required, CallbackContract = typeof(ILocalServiceCallback))]
    public interface IPatientClient : ILoginService, IPatientData, ILocalPatientAppInfo
    {
        [OperationContract]
        void ClosePatientClient();

        [OperationContract]
        bool IsActive();

        [OperationContract]
        void ForceClosePatientClient();

        /// <summary>
        /// These four methods address one transfer job by its Guid access code: add a file, set the
        /// file list, resume, and finalize.
        /// </summary>
        [OperationContract]
        void AddFileToFileTransferJob(Guid accessCode, string path, Guid fileId);

        [OperationContract]
        void SetTransferJobFiles(Guid accessCode, IEnumerable<ImportFileInfo> files);

        [OperationContract]
        void ResumeFileTransferJob(Guid accessCode);

        [OperationContract]
        void FinalizeFileTransferJob(Guid accessCode);

        [OperationContract]
        void CreateReportUploadJob(string path, Guid reportResultId, int processid, bool isReportResult);

        [OperationContract]
        void RefreshVisibleTasks();

        /// <summary>
        /// Returns an int and hands back the import count and the open report count through the out
        /// parameters.
        /// </summary>
        [OperationContract]
        int GetNumberOfRunningClientSideJobs(out int imports, out int reportsOpen);

        [OperationContract]
        void TransferRecordingToServer(ExamDataImportInfo importInfo);

        [OperationContract]
        void ImportExamData(ExamDataImportInfo importInfo);

        /// <summary>
        /// This overload has no OperationContract, so it is not exposed over the service and can be
        /// called only on a local implementation.
        /// </summary>
        Guid ImportExamData(ExamDataImportInfo importInfo, IConnection connection);
 
        [OperationContract]
        void RegisterTask(TaskItem item);

        [OperationContract]
        void AutoImport(ExamDataImportInfo info, bool online);

        [OperationContract]
        void OpenReport(Guid reportResultId, bool readOnly);

        [OperationContract]
        void Export(Guid examId, string destLocation, string password, bool includeVideo, bool includeAttachments, bool anonimize, Guid fileformatId);

        [OperationContract]
        void ExportSelfContained(Guid examId, string destLocation, string password, bool includeVideo, bool includeAttachments, bool anonimize, Guid fileformatId);



        [OperationContract]
        Guid? GetServerId();

        [OperationContract]
        void SyncExamDataToServer(Guid examId);

        [OperationContract]
        string GetReaderServerUrl(Guid examId);

        /// <summary>
        /// The URL is the return value; the identity comes back through the out parameter.
        /// </summary>
        [OperationContract]
        string GetRemoteServerUrl(out string identity);

        [OperationContract]
        Guid RequestRemoteControlAccessInfo(Guid examId, int requestedAccessLevel, AccessApplicationTypes type);

        /// <summary>
        /// Declared separately from IExamDataStreamer's method of the same name, since this
        /// interface does not inherit that contract.
        /// </summary>
        [OperationContract]
        bool IsTransferringExam(Guid examId);

        [OperationContract]
        void CancelTransfer(Guid examId);

        [OperationContract]
        Guid RequestRemoteConfigCacheAccess();

        [OperationContract]
        void ResetAllTasks();

        [OperationContract]
        void DeleteOfflineExam(Exam exam);

        [OperationContract]
        void ClearCache();

        [OperationContract]
        Guid GetClientId();

        [OperationContract]
        void NotifyRecordingExamId(Guid examId);

        [OperationContract]
        void SendTriggerSync();
    }
}
