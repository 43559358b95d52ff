/*
 * Every method here is a WCF operation marked with OperationContract, and the second
 * HISNotification overload is told apart by its explicit Name, because a WCF contract cannot
 * expose two operations under one name. The calls key on three things: an access code bound to one
 * exam session, an exam, model or user id, or nothing at all for licensing, ports, paths and
 * health checks. Results come back as plain values, Guids or data contracts such as
 * ServiceAccessInfo and UserInfo.
 */
using System;
using System.ServiceModel;

namespace ralvaTra.Patient.Extensions
{
	/// <summary>
	/// Local service of the patient server, reached by recorders, readers and tasks through
	/// ralvaTra.Server.PatientServiceInfo. Most calls take the access code the server granted for
	/// one exam.
	/// </summary>
	[ServiceContract]
	public interface IPatientServiceInfo
	{
		[OperationContract]
		ServiceAccessInfo ServiceRequestExamInfo(Guid accessCode);

		/// <summary>
		/// Takes the whole ExamInfo; ServiceUpdateExamInfo2 below takes the same arguments plus a
		/// list that limits which properties are applied.
		/// </summary>
		[OperationContract]
		void ServiceUpdateExamInfo(Guid accessCode, ExamInfo examInfo, bool auditTrail);

		/// <summary>
		/// Like ServiceUpdateExamInfo, but only the named properties are taken over.
		/// </summary>
		[OperationContract]
		void ServiceUpdateExamInfo2(Guid accessCode, ExamInfo examInfo, bool auditTrail, string[] properties);

		[OperationContract]
		void ServiceSetPrunedExamInfo(Guid accessCode, ExamInfo examInfo, bool isUndoPrune);

		[OperationContract]
		void ServiceDisconnect(Guid accessCode);

		[OperationContract]
		byte[] GetMachineLearningModel(Guid modelId);

		[OperationContract]
		void EmailPasswordForSingleReader(Guid accessCode);

		[OperationContract]
		bool VerifyPasswordForSingleReader(Guid accessCode, string password);

		[OperationContract]
		void ResetPasswordVerification(Guid accessCode);

		[OperationContract]
		void SetPorts(int intranetReader, int internetReader, int intranetRecorder, int internetRecorder);

		[OperationContract]
		bool IsAllowed(string feature);

		[OperationContract]
		void RefreshLicenseSchema();

		[OperationContract]
		void RaiseUpdatePending(Guid taskId);

		[OperationContract]
		void HISNotification(HISNotification notification);

		/// <summary>
		/// Overload with report fields; WCF needs its own operation name for it.
		/// </summary>
		[OperationContract(Name = "HISNotificationWithReportFields")]
		void HISNotification(HISNotification notification, HISReportFieldsInfo hisReportFieldInfo);

		/// <summary>
		/// UseLicense2 repeats these parameters and adds examLicenseInfo, and UseLicense3 adds
		/// upload age, size and a video flag. Each needs its own name, because WCF operations are
		/// matched by name and not by signature.
		/// </summary>
		[OperationContract]
		void UseLicense(Guid operationId, Guid examId, Guid userId, TimeSpan duration, int channelCount);

		[OperationContract]
		void UseLicense2(Guid operationId, Guid examId, Guid userId, TimeSpan duration, int channelCount, byte[] examLicenseInfo);

		[OperationContract]
		void UseLicense3(Guid operationId, Guid examId, Guid userId, TimeSpan duration, int channelCount, byte[] examLicenseInfo,
			TimeSpan daysSinceUploaded, long size, bool hasVideo);

		/// <summary>
		/// Needs both the exam id and an access code, unlike StartNewExamTask, which takes the exam
		/// id and a task type but no access code.
		/// </summary>
		[OperationContract]
		Guid RunAutomaticSleepStagingTask(Guid examId, Guid accessCode);

		[OperationContract]
		UserInfo GetUserByAccessCode(Guid accessCode);

		[OperationContract]
		void MoveExamToNextWorkflowState(Guid accessCode);

		[OperationContract]
		void PrepareInstantRecord(Guid accessCode);

		[OperationContract]
		void CheckLicenseStatus();

		[OperationContract]
		void Ping();

		[OperationContract]
		void TransferCompleted(Guid accessCode);

		[OperationContract]
		string GetSpikeAndSeizureDetectorTypeName();

		[OperationContract]
		void UpdateExamDataVerification(Guid examId, string info);

		[OperationContract]
		void CheckGenerateExamDataVerificationInfo(Guid accessCode);

		[OperationContract]
		bool IsDesktop();

		/// <summary>
		/// siteId is nullable, so a caller can ask without naming a site.
		/// </summary>
		[OperationContract]
		string GetCurrentActiveWorkareaPath(Guid? siteId);

		[OperationContract]
		string GetVideoWorkareaPath();

		[OperationContract]
		bool HasConfigSavePermissions(Guid userId);

		/// <summary>
		/// Returns a Guid, as RunAutomaticSleepStagingTask does, for the task that was started.
		/// </summary>
		[OperationContract]
		Guid StartNewExamTask(Guid examId, Guid taskTypeId, string parameters, Guid guid);

		[OperationContract]
		HostInfoForStratusAmp GetHostInfoForStratusAmp();

		[OperationContract]
		void ChargeForStorage(SiteStorageInfo[] siteSizes);
	}
}
