/*
 * Answers the patient-service calls a reader makes when no server is present, using fixed local
 * values. StandaloneReader creates a new instance each time it needs one, both through its
 * provider method and in _Connect, and the class keeps no state of its own. Only a few calls do
 * anything: one returns an access info with no user or exam, one checks for the video feature, and
 * several return without doing anything. Every other member throws NotImplementedException, so any
 * standalone code path that reaches one fails with that exception.
 */
using ralvaTra.Patient.Extensions;
using System;

namespace ralvaTra.Signum.Standalone
{
    class StandalonePatientServiceInfo : IPatientServiceInfo
    {
        /// <summary>
        /// Ignores the access code and returns an access info with no user, no exam and no path.
        /// StandaloneReader._GetSessionState builds its own access info from the same argument
        /// pattern but adds the exam id and the file path.
        /// </summary>
        public ServiceAccessInfo ServiceRequestExamInfo(Guid accessCode)
        {
            UserInfo user = null;

            return new ServiceAccessInfo(user, null, null, null, null, null, null, null, 111, null, null, null, null);
        }

        public void ServiceUpdateExamInfo(Guid accessCode, ExamInfo examInfo, bool auditTrail)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// There is nothing to release locally, so disconnecting returns without throwing.
        /// </summary>
        public void ServiceDisconnect(Guid accessCode)
        {
        }
        public byte[] GetMachineLearningModel(Guid modelId)
        {
            throw new NotImplementedException();
        }
        public void EmailPasswordForSingleReader(Guid accessCode)
        {
            throw new NotImplementedException();
        }
        public bool VerifyPasswordForSingleReader(Guid accessCode, string password)
        {
            throw new NotImplementedException();
        }
        public void ResetPasswordVerification(Guid accessCode)
        {
            throw new NotImplementedException();
        }
        public void SetPorts(int intranetReader, int internetReader, int intranetRecorder, int internetRecorder)
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// Only "video" is allowed, matched ignoring case. So "Video" returns true, while null or
        /// any other feature name returns false.
        /// </summary>
        public bool IsAllowed(string feature)
        {
            if (feature != null && feature.Equals("video", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            return false;
        }
        public void RefreshLicenseSchema()
        {
            throw new NotImplementedException();
        }
        public void RaiseUpdatePending(Guid taskId)
        {
            throw new NotImplementedException();
        }

        public void HISNotification(HISNotification notification)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// This overload returns without recording any licence use, while UseLicense2 and
        /// UseLicense3 throw.
        /// </summary>
        public void UseLicense(Guid operationId, Guid examId, Guid userId, TimeSpan duration, int channelCount)
        {
        }

        public Guid RunAutomaticSleepStagingTask(Guid examId, Guid accessCode)
        {
            throw new NotImplementedException();
        }

        public void HISNotification(HISNotification notification, HISReportFieldsInfo hisReportFieldInfo)
        {
            throw new NotImplementedException();
        }

        public UserInfo GetUserByAccessCode(Guid accessCode)
        {
            throw new NotImplementedException();
        }

        public void MoveExamToNextWorkflowState(Guid accessCode)
        {
            throw new NotImplementedException();
        }

        public void PrepareInstantRecord(Guid accessCode)
        {
            throw new NotImplementedException();
        }

        public void CheckLicenseStatus()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Ping does nothing and returns normally, so a liveness check against this service passes.
        /// </summary>
        public void Ping()
        {
        }

        public void TransferCompleted(Guid accessCode)
        {
            throw new NotImplementedException();
        }

        public string GetSpikeAndSeizureDetectorTypeName()
        {
            throw new NotImplementedException();
        }
        public void ServiceUpdateExamInfo2(Guid accessCode, ExamInfo examInfo, bool auditTrail, string[] properties)
        {
            throw new NotImplementedException();
        }
        public void ServiceSetPrunedExamInfo(Guid accessCode, ExamInfo examInfo, bool isUndoPrune)
        {
            throw new NotImplementedException();
        }

        public void UseLicense2(Guid operationId, Guid examId, Guid userId, TimeSpan duration, int channelCount, byte[] examLicenseInfo)
        {
            throw new NotImplementedException();
        }

        public void UseLicense3(
            Guid operationId, 
            Guid examId, 
            Guid userId, 
            TimeSpan duration, 
            int channelCount, 
            byte[] examLicenseInfo, 
            TimeSpan daysSinceUploaded, 
            long size, 
            bool hasVideo)
        {
            throw new NotImplementedException();
        }

        public void UpdateExamDataVerification(Guid examId, string info)
        {
            throw new NotImplementedException();
        }

        public void CheckGenerateExamDataVerificationInfo(Guid accessCode)
        {
            throw new NotImplementedException();
        }

        public bool IsDesktop()
        {
            throw new NotImplementedException();
        }

        public string GetCurrentActiveWorkareaPath(Guid? siteId)
        {
            throw new NotImplementedException();
        }

        public string GetVideoWorkareaPath()
        {
            throw new NotImplementedException();
        }

        public bool HasConfigSavePermissions(Guid userId)
        {
            throw new NotImplementedException();
        }

        public Guid StartNewExamTask(Guid examId, Guid taskTypeId, string parameters, Guid guid)
        {
            throw new NotImplementedException();
        }

        public HostInfoForStratusAmp GetHostInfoForStratusAmp()
        {
            throw new NotImplementedException();
        }

        public void ChargeForStorage(SiteStorageInfo[] siteSizes)
        {
            throw new NotImplementedException();
        }
    }
}
