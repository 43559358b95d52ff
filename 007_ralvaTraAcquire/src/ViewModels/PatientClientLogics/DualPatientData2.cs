/*
 * Routes patient-data calls between a local desktop store and an optional remote store. Most calls
 * run while holding the read side of the shared _synchronizationLock and release it in finally.
 * New visits, patients, exam search, exam locks and updates of local exams go to the desktop
 * store. Existing visits come from the remote store when one is present, and exam inserts follow
 * wherever the visit is registered. Changes to local exams queue a sync trigger, and RegisterExam2
 * checks the recorded file, then records it on the local exam and sets its workflow to Recording.
 */
using ralvaTra.Patient.Data;
using ralvaTra.Patient.Extensions;
using log4net;
using System;

namespace ralvaTra.Acquire.ViewModels.PatientClientLogics
{
    internal class DualPatientData2 : DualPatientData
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(DualPatientData2));

        public DualPatientData2(ralvaTra.Patient.Client.Logics.ClientLogics clientLogics)
            : base(clientLogics)
        {
        }

        public override byte[] GetVisitFromPatientId2(Guid patientId, bool newVisit, bool includeExams)
        {
            byte[] ret = null;
            try
            {
                _synchronizationLock.EnterReadLock();
                // A new visit, or a missing remote store, is served locally. Otherwise the visit
                // is read from the remote store.
                if (newVisit || RemotePatientData == null)
                {
                    ret = DesktopPatientData.GetVisitFromPatientId2(patientId, newVisit, includeExams);
                }
                else
                {
                    ret = RemotePatientData.GetVisitFromPatientId2(patientId, newVisit, includeExams);
                }
            }
            finally
            {
                _synchronizationLock.ExitReadLock();
            }

            return ret;
        }

        public override bool InsertPatient(Patient.Data.Patient patient)
        {
            bool ret;
            try
            {
                _synchronizationLock.EnterReadLock();
                _logger.Debug("Insert Patient + " + patient.PatientId);
                ret = DesktopPatientData.InsertPatient(patient);
            }
            finally
            {
                _synchronizationLock.ExitReadLock();
            }

            return ret;
        }

        public override bool InsertExam(Exam exam)
        {
            bool ret;
            try
            {
                _synchronizationLock.EnterReadLock();
                _logger.Info("Insert Exam " + exam.Id + ", ExamId: " + exam.ExamId.ToString());
                // The visit lookup decides the target: a visit found in the desktop store keeps
                // the exam local, and any other exam is inserted remotely.
                if (DesktopPatientData.GetVisit(exam.VisitId, new VisitViewFilter()) != null) // Is Locally registered visit
                {
                    ret = DesktopPatientData.InsertExam(exam);
                }
                else
                {
                    ret = RemotePatientData.InsertExam(exam);
                }
            }
            finally
            {
                _synchronizationLock.ExitReadLock();
            }

            return ret;
        }

        public override bool UpdateExam(Exam currentExam)
        {
            _logger.Info("Update Exam " + currentExam.Id);

            // Exams that _IsLocal rejects are left to the base. Local exams are updated on the
            // desktop store, and "UpdateExam" is queued for sync only after the lock is released.
            if (_IsLocal(currentExam) == false)
            {
                return base.UpdateExam(currentExam);
            }

            bool ret;
            try
            {
                _synchronizationLock.EnterReadLock();
                ret = DesktopPatientData.UpdateExam(currentExam);
            }
            finally
            {
                _synchronizationLock.ExitReadLock();
            }

            _triggerSyncQueue.Enqueue("UpdateExam");

            return ret;
        }

        public override void PrepareInstantRecord(Guid examId)
        {
            // The sync is triggered before the base prepares the instant recording.
            _SendTriggerSync();
            base.PrepareInstantRecord(examId);
        }

        public override byte[] FindExams2(byte[] filter)
        {
            // Exam search always uses the desktop store and takes no lock.
            return DesktopPatientData.FindExams2(filter);
        }

        public override bool LockExam(Guid examId)
        {
            try
            {
                _synchronizationLock.EnterReadLock();
                return DesktopPatientData.LockExam(examId);
            }
            finally
            {
                _synchronizationLock.ExitReadLock();
            }
        }

        public override void UnlockExam(Guid examId)
        {
            try
            {
                _synchronizationLock.EnterReadLock();
                DesktopPatientData.UnlockExam(examId);
            }
            finally
            {
                _synchronizationLock.ExitReadLock();
            }
            _triggerSyncQueue.Enqueue("UnlockExam");
        }

        public override void RegisterExam2(Exam examToRegister)
        {
            // Both checks run before the lock is taken: the path must be non-empty and the file
            // must exist, or ArgumentException is thrown.
            if (String.IsNullOrEmpty(examToRegister.RecordedPath))
                throw new System.ArgumentException("The exam being registered doesn't have a path to register", nameof(examToRegister));

            if (System.IO.File.Exists(examToRegister.RecordedPath) == false)
                throw new System.ArgumentException("The exam being regisitered doesn't exist", nameof(examToRegister));

            try
            {
                _synchronizationLock.EnterReadLock();

                _logger.Info("Register Exam = " + examToRegister.ExamId.ToString());
                Exam exam = DesktopPatientData.GetExam(examToRegister.ExamId);
                // An exam with no path yet, or with the same path up to letter case (C:\Rec\A.x
                // matches c:\rec\a.x), may be registered again. A different path throws.
                if (!String.IsNullOrEmpty(exam.RecordedPath) && exam.RecordedPath.Equals(examToRegister.RecordedPath, StringComparison.OrdinalIgnoreCase) == false)
                    throw new System.ArgumentException("The exam has already been registered to a different path (current = " + exam.RecordedPath + ", previous = " + examToRegister.RecordedPath + ")", nameof(examToRegister));

                // Registration is refused for an exam that _IsLocal does not accept.
                if (_IsLocal(exam) == false)
                    throw new System.InvalidOperationException("The exam is not locked on this acquisition system");

                exam.RecordedDate = examToRegister.RecordedDate;
                exam.RecordedDateUTC = examToRegister.RecordedDateUTC;
                exam.RecordedPath = examToRegister.RecordedPath;
                exam.NoFENVEZAData = examToRegister.NoFENVEZAData;
                exam.RecordingMode = examToRegister.RecordingMode;
                exam.HasVideo = examToRegister.HasVideo;
                exam.BedId = examToRegister.BedId;

                // The recorded details are saved before the workflow moves to Recording. The exam
                // is then read back only to log its new state.
                DesktopPatientData.UpdateExam(exam);
                DesktopPatientData.SetWorkflowState(examToRegister.ExamId, FixedWorkflowStates.Recording);

                exam = DesktopPatientData.GetExam(examToRegister.ExamId);
                _logger.Info("REGISTER EXAM WORKFLOWSTATE Server = " + exam.WorkflowStateId);
            }
            finally
            {
                _synchronizationLock.ExitReadLock();
            }
        }
    }
}
