/*
 * Implements the WCF exam-data streaming service: clients enqueue transfers, query, pause, resume
 * and cancel them by access code, and can force a reset of the whole service. Every operation
 * except Ping, IsTransferringExam and IsTransferringExams runs under one static lock shared by all
 * sessions, so calls from different clients execute one at a time even though the service allows
 * multiple concurrency. Running transfers are reached through FENVEZAFileMonitor, and queued or
 * finished ones through FENVEZATransferInfoManager; most control methods try the monitor first and
 * fall back to the manager. Errors are logged by _ErrorHandler before they reach the caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.Extensions;
using ralvaTra.Signum.HomeRecorder.Streaming.Server.Logics.Logs;
using log4net;
using Toolbox.Utils;
using Toolbox.Utils.Interfaces;
using Toolbox.Utils.Wcf;

namespace ralvaTra.Signum.HomeRecorder.Streaming.Server.Logics
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, 
        ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class Streamer : IExamDataStreamer
    {
        #region fields
        private static readonly ILog _logger = LogManager.GetLogger(typeof(Streamer));

        /// <summary>
        /// Static, so it spans every per-session instance and also guards the cancel loop in
        /// ResetServiceAndClean.
        /// </summary>
        private static readonly object _lock = new Object();

        #endregion fields
        #region ctor
        #endregion ctor

        #region IExamDataStreamer

        public void TransferData(ExamDataImportInfo info, String recorderServerAddress, String recorderServerIdentity)
        {
            lock (_lock)
            {
                // Only enqueues the job with TransferMethod.Default; TransferLoop picks it up
                // later.
                _ErrorHandler(() => FENVEZATransferInfoManager.Current.Enqueue(info, recorderServerAddress, recorderServerIdentity, TransferMethod.Default));
            }
        }

        public void TransferDataByteWise(ExamDataImportInfo info, String fileStreamServerAddress, String fileStreamServerIdentity)
        {
            lock (_lock)
            {
                _ErrorHandler(() => _OnTransferDataByteWise(info, fileStreamServerAddress, fileStreamServerIdentity));
            }
        }

        protected virtual void _OnTransferDataByteWise(ExamDataImportInfo info, String fileStreamServerAddress, String fileStreamServerIdentity)
        {
            FENVEZATransferInfoManager.Current.Enqueue(info, fileStreamServerAddress, fileStreamServerIdentity, TransferMethod.ByteWise);
        }

        

        public ExamDataStreamerJobStatus GetJobStatus(Guid accessCode)
        {
            lock (_lock)
            {
                // Value-returning calls use the generic handler, which turns any failure into a
                // FaultException that carries only the message.
                return _ErrorHandler(() => _OnGetJobStatus(accessCode));
            }
        }

        protected virtual ExamDataStreamerJobStatus _OnGetJobStatus(Guid accessCode)
        {
            ExamDataStreamerJobStatus jobStatus = null;
            // The status of a working transfer comes from its live monitor; otherwise the
            // manager's stored info is used, and the result is null if neither knows the code.
            if (FENVEZAFileMonitor.IsWorking(accessCode))
            {
                jobStatus = FENVEZAFileMonitor.GetInstance(accessCode).JobStatus;
            }
            else
            {
                FENVEZATransferInfo info = FENVEZATransferInfoManager.Current.GetTransferInfo(accessCode);
                if (info != null)
                    jobStatus = info.JobStatus;
            }

            if (jobStatus != null)
            {
                // Reading the status of a job that has ended also passes it to the manager's
                // Remove with the value 5, so polling clients drive the cleanup of finished jobs.
                if (jobStatus.Status == TaskStatus.Canceled || jobStatus.Status == TaskStatus.Complete || jobStatus.Status == TaskStatus.Failed)
                {
                    FENVEZATransferInfoManager.Current.Remove(accessCode, 5);
                }
            }
            
            return jobStatus;
        }

        public ExamDataStreamerJobStatus[] GetJobStatuses()
        {
            lock (_lock)
            {
                // Statuses come only from the manager's stored infos, not from the live monitor
                // instances that GetJobStatus prefers.
                return
                        _ErrorHandler(
                            () =>
                                FENVEZATransferInfoManager.Current.GetTransferInfos().Select(t => t.JobStatus).ToArray());
            }
        }

        public void TogglePause(Guid accessCode)
        {
            lock(_lock)
            {
                _ErrorHandler(() =>
                {
                    // Only a working transfer can be paused; for any other code the
                    // NotSupportedException is logged and rethrown unchanged by the void handler.
                    if (FENVEZAFileMonitor.IsWorking(accessCode))
                        FENVEZAFileMonitor.GetInstance(accessCode).TogglePause();
                    else
                        throw new NotSupportedException();
                });
            }
        }

        public void Cancel(Guid accessCode)
        {
            lock (_lock)
            {
                _ErrorHandler(() => _OnCancel(accessCode));
            }
        }

        protected virtual void _OnCancel(Guid accessCode)
        {
            // Both branches remove the job from the manager with -1; a working transfer is
            // cancelled through its monitor first.
            if (FENVEZAFileMonitor.IsWorking(accessCode))
            {
                FENVEZAFileMonitor.GetInstance(accessCode).Cancel();
                FENVEZATransferInfoManager.Current.Remove(accessCode, -1);
            }
            else
            {
                FENVEZATransferInfoManager.Current.Remove(accessCode, -1);
            }
        }

        /// <summary>
        /// Does nothing; a call that returns only shows that the service answered.
        /// </summary>
        public void Ping()
        {
        }

        public void ResumeTransfer(Guid accessCode)
        {
            lock (_lock)
            {
                _ErrorHandler(() =>
                {
                    // A working transfer resumes in place, and any other is handed to the
                    // manager's Retry.
                    if (FENVEZAFileMonitor.IsWorking(accessCode))
                        FENVEZAFileMonitor.GetInstance(accessCode).ResumeTransfer(accessCode);
                    else
                        FENVEZATransferInfoManager.Current.Retry(accessCode);
                });
            }
        }
        
        public bool IsTransferringExam(Guid examId)
        {
            // Unlike the other queries, this one is not taken under _lock.
            return this._ErrorHandler(() => _OnIsTransferringExam(examId));
        }

        protected virtual bool _OnIsTransferringExam(Guid examId)
        {
            return FENVEZATransferInfoManager.Current.IsTransferringExam(examId);
        }

        public bool[] IsTransferringExams(Guid[] examIds)
        {
            return this._ErrorHandler(() =>
            {
                var result = new List<bool>();
                // One result per id, in input order; for example three ids give an array of three
                // bools.
                foreach(var id in examIds)
                {
                    result.Add(_OnIsTransferringExam(id));
                }
                return result.ToArray();
            });
        }
        /// <summary>
        /// Logs the failure and replaces it with a FaultException that holds only the message, so
        /// the client sees the text but not the exception type.
        /// </summary>
        private TValue _ErrorHandler<TValue>(Func<TValue> action)
        {
            try
            {
                return action.Invoke();
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                throw new FaultException(ex.Message);
            }
        }

        /// <summary>
        /// Logs the failure and rethrows the original exception with its stack, so void operations
        /// fail differently from value-returning ones.
        /// </summary>
        private void _ErrorHandler(Action action)
        {
            try
            {
                action.Invoke();
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                throw;
            }
        }

        public void ResetServiceAndClean()
        {
            _OnResetServiceAndClean();
        }

        protected virtual void _OnResetServiceAndClean()
        {
            //Leave at tag that notifies start up that cleaning should be done
            var filepath = Path.Combine(Path.GetTempPath(), "iFENVEZAReset.tmp");
            // The marker is read by HomeRecorderStreamingServerLogics._Initialize on the next
            // start, which then deletes the persisted state and temp zips.
            File.Create(filepath);

            //We need to finish off all transfers
            var t = new Thread(() =>
            {
                try
                {
                    // Every known transfer is cancelled under the shared lock, so no other service
                    // call touches the queue while it is being emptied.
                    lock (_lock)
                    {
                        var transferInfos = FENVEZATransferInfoManager.Current.GetTransferInfos();
                        foreach (var info in transferInfos)
                            _OnCancel(info.AccessCode);
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error("_OnResetServiceAndClean: Failed to cancel all transfers", ex);
                }
            });
            t.Start();
            // Waits at most 30 seconds; if cancelling takes longer, the process still exits below.
            t.Join(new TimeSpan(0, 0, 30));

            //Kill the process after a short delay (Which alows this thread to be finished
            var t2 = new Thread(() =>
            {
                // The exit runs on its own thread after 2 seconds, so this call can return to the
                // client before the process ends with code 1.
                Thread.Sleep(2000);
                Environment.Exit(1);
            });
            t2.Start();
        }

        protected void _Reset()
        {
            // Clears both the monitor and the manager under the same lock the service calls use.
            lock (_lock)
            {
                FENVEZAFileMonitor.Reset();
                FENVEZATransferInfoManager.Current.Reset();
            }
        }

        #endregion IExamDataStreamer
    }
}
