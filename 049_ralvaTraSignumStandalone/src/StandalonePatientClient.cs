/*
 * Client that fills the patient client, login service and patient data roles in standalone mode
 * without any server. Login calls do nothing and IsLoggedIn returns true, so code that checks the
 * login proceeds. Activity, dual-connection and upgrade queries report false, and the license
 * warning is null. The server version comes from the local build number, and the reader URL is
 * built locally from a NetTcp bindings factory.
 */
using ralvaTra.Patient.Data;
using ralvaTra.Patient.Extensions;
using ralvaTra.Signum.Server;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Toolbox.Utils;

namespace ralvaTra.Signum.Standalone
{
	class StandalonePatientClient : StandaloneDataSource, IPatientClient, ILoginService, IPatientData, ILocalPatientAppInfo
	{
		/// <summary>
		/// Closing has no effect here.
		/// </summary>
		public void ClosePatientClient()
		{

		}

		/// <summary>
		/// Reports the client as inactive even though IsLoggedIn reports true.
		/// </summary>
		public bool IsActive()
		{
			return false;
		}

		public void ForceClosePatientClient()
		{

		}

		public Guid CreateFileImportJob(Guid examId)
		{
			throw new NotImplementedException();
		}

		public Guid CreateFileExportJob(Guid examId)
		{
			throw new NotImplementedException();
		}

		public void AddFileToFileTransferJob(Guid accessCode, string path)
		{
			throw new NotImplementedException();
		}

		public void GetUploadStatus(Guid accessCode)
		{
			throw new NotImplementedException();
		}

		public void PauseFileTransferJob(Guid accessCode)
		{
			throw new NotImplementedException();
		}

		public void ResumeFileTransferJob(Guid accessCode)
		{
			throw new NotImplementedException();
		}

		public void CancelFileTransferJob(Guid accessCode)
		{
			throw new NotImplementedException();
		}

		public void FinalizeFileTransferJob(Guid accessCode)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// Credentials are neither checked nor stored, so every login attempt is accepted.
		/// </summary>
		public void Login(Guid connectionId, String username, String password, Boolean bypassMinimumClientVersion)
		{

		}

		public System.Threading.Tasks.Task LoginAsync(Connection connection, String username, String password)
		{
			// Returns an already completed task, so awaiting callers continue at once. The true
			// value is not visible to callers because the signature is a plain Task.
			return System.Threading.Tasks.Task.FromResult(true);
		}

		public Boolean IsLoggedIn()
		{
			return true;
		}

		public void SubscribeToChanges()
		{
		}

		public void CreateReportImportJob(string path, bool external, Guid reportResultId)
		{
			throw new NotImplementedException();
		}

		public void SetTransferJobFiles(Guid accessCode, IEnumerable<String> paths)
		{
			throw new NotImplementedException();
		}

		public void RefreshVisibleTasks()
		{
			throw new NotImplementedException();
		}

		public int GetNumberOfRunningClientSideJobs(out int imports, out int reportsOpen)
		{
			throw new NotImplementedException();
		}

		public void CreateReportImportJob(string path, Guid reportResultId)
		{
			throw new NotImplementedException();
		}

		public void CancelAllFileTransferJobs()
		{
			throw new NotImplementedException();
		}

		public void CreateReportImportJob(string path, Guid reportResultId, int processid)
		{
			throw new NotImplementedException();
		}

		public void AddFileToFileTransferJob(Guid accessCode, string path, Guid fileId)
		{
			throw new NotImplementedException();
		}

		public void SetTransferJobFiles(Guid accessCode, IEnumerable<ImportFileInfo> files)
		{
			throw new NotImplementedException();
		}

		public void CreateReportUploadJob(string path, Guid reportResultId, int processid)
		{
			throw new NotImplementedException();
		}

		public void CreateReportUploadJob(string path, Guid reportResultId, int processid, Boolean isReportResult)
		{
			throw new NotImplementedException();
		}

		public void TransferRecordingToServer(ExamDataImportInfo importInfo)
		{
			throw new NotImplementedException();
		}

		public void ImportExamData(ExamDataImportInfo importInfo)
		{
			throw new NotImplementedException();
		}

		public Version GetServerSoftwareVersion()
		{
			// new Version(string) parses Tools.BuildNumber and throws if it is not a version
			// string of two to four numeric parts.
			return new Version(Tools.BuildNumber);
		}

		public Guid ImportExamData(ExamDataImportInfo importInfo, IConnection connection)
		{
			throw new NotImplementedException();
		}

		public void RegisterTask(TaskItem item)
		{
			throw new NotImplementedException();
		}

		public void AutoImport(ExamDataImportInfo info, Boolean online)
		{
			throw new NotImplementedException();
		}

		public void OpenReport(Guid reportResultId, Boolean readOnly)
		{
			throw new NotImplementedException();
		}

		public void Export(Guid examId, string destLocation, string password, bool includeVideo, bool includeAttachments, bool anonimize, Guid fileformatId)
		{
			throw new NotImplementedException();
		}

		public void ExportSelfContained(Guid examId, string destLocation, string password, bool includeVideo, bool includeAttachments, bool anonimize, Guid fileformatId)
		{
			throw new NotImplementedException();
		}

		public void SynchronizeConfigDatabase()
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// Standalone mode never requests a second connection.
		/// </summary>
		public Boolean ShouldBeDualConnection()
		{
			return false;
		}

		public Guid? GetServerId()
		{
			throw new NotImplementedException();
		}

		public String GetReaderServerUrl(Guid examId)
		{
			// The URI depends only on the factory settings and the argument 0, so every examId
			// yields the same endpoint.
			var fact = new BindingsFactory(BindingsFactory.Schemes.NetTcp, true, true);
			return fact.CreateReaderEndpointUri(0).ToString();
		}

		public void SyncExamDataToServer(Guid examId)
		{
			throw new NotImplementedException();
		}

		public Guid RequestRemoteControlAccessInfo(Guid examId, int requestedAccessLevel, AccessApplicationTypes type)
		{
			throw new NotImplementedException();
		}

		public bool IsTransferringExam(Guid examId)
		{
			throw new NotImplementedException();
		}

		public bool IsDualDonnection()
		{
			throw new NotImplementedException();
		}

		public string GetRemoteServerUrl(out string identity)
		{
			throw new NotImplementedException();
		}

		public Guid RequestRemoteConfigCacheAccess()
		{
			throw new NotImplementedException();
		}

		public void DeleteOfflineExam(Exam exam)
		{
			throw new NotImplementedException();
		}

		public bool IsAcquire()
		{
			throw new NotImplementedException();
		}

		public Connection GetLoggedInConnection()
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// The upgrade service is reported as disabled on every call.
		/// </summary>
		public Boolean EnableUpgradeService()
		{
			return false;
		}

		public void ResetAllTasks()
		{
			throw new NotImplementedException();
		}

		public void ClearCache()
		{
			throw new NotImplementedException();
		}

		public void LoginCheckPrivileges(Guid connectionId, string username, string password, Guid examID)
		{
			throw new NotImplementedException();
		}

		public Guid GetClientId()
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// Recording, transfer-cancel and sync notifications are accepted and ignored.
		/// </summary>
		public void NotifyRecordingExamId(Guid examId)
		{

		}

		public void CancelTransfer(Guid examId)
		{

		}

		public void SendTriggerSync()
		{

		}

		public String CheckLicensewWarning()
		{
			// Returns null on every call, so callers never get warning text.
			return null;
		}
	}
}
