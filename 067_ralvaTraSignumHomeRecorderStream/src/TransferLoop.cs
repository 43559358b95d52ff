/*
 * Runs a single background worker that, about once a second, takes the next queued transfer from
 * FENVEZATransferInfoManager and starts it through FENVEZAFileMonitor, as long as fewer monitor
 * instances exist than the concurrency limit. The loop is a lazily created singleton that the
 * server starts after opening its host and stops first on shutdown. If a transfer fails to start,
 * the error is logged and the job is marked failed; any other error in a pass is logged without
 * ending the loop.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Threading;
using ralvaTra.Signum.HomeRecorder.Streaming.Server.Logics.Logs;
using log4net;
using Toolbox.Utils.Interfaces;

namespace ralvaTra.Signum.HomeRecorder.Streaming.Server.Logics
{
    /// <summary>
    /// Library class to simplify using Wcf streaming services while hiding complexity.
    /// </summary>
    public class TransferLoop
    {
        #region fields

        /// <summary>
        /// Static and set by Start; _CanStartNewTransfer reads it on every pass.
        /// </summary>
        private static int _maxConcurrentJobs = 1;

        private static readonly ILog _logger = LogManager.GetLogger(typeof(TransferLoop));

        private static readonly Object _instanceLock = new Object();
        private static TransferLoop _instance;

        private readonly BackgroundWorker _transferWorker;

        #endregion fields

        #region ctor

        /// <summary>
        /// Singleton property.
        /// </summary>
        public static TransferLoop Current
        {
            get
            {
                lock (_instanceLock)
                {
                    // Created on first access under _instanceLock, so concurrent callers all get
                    // the same instance.
                    return _instance ?? (_instance = new TransferLoop());
                }
            }
        }

        private TransferLoop()
        {
            _transferWorker = new BackgroundWorker();

            _transferWorker.DoWork += _TransferWorkerDoWork;
            _transferWorker.WorkerSupportsCancellation = true;
        }

        #endregion ctor

        #region public

        /// <summary>
        /// Start the transfer query.
        /// </summary>
        public void Start(int maxConcurrentJobs = 1)
        {
            _maxConcurrentJobs = maxConcurrentJobs;
            // BackgroundWorker throws InvalidOperationException if it is already running, so
            // calling Start a second time without a stop in between fails.
            _transferWorker.RunWorkerAsync();
        }
        /// <summary>
        /// Stop the transfer query.
        /// </summary>
        public void Stop()
        {
            // Only requests cancellation; the loop notices it at the top of its next pass, up to a
            // second later.
            _transferWorker.CancelAsync();
        }

        #endregion public

        #region private
        private void _TransferWorkerDoWork(Object sender, DoWorkEventArgs e)
        {            
            while (true)
            {
                try
                {                    
                    if (_transferWorker.CancellationPending)
                    {
                        // Marks the worker's result as cancelled; break still goes through
                        // finally, so the worker ends after one more one-second sleep.
                        e.Cancel = true;
                        break;
                    }
                                   
                    // The capacity check, the dequeue and the start of the transfer all run inside
                    // the disposable lock from FENVEZAFileMonitor.AcquireLock, which is released
                    // at the end of the using block.
                    using(FENVEZAFileMonitor.AcquireLock())
                    {
                        if (!_CanStartNewTransfer())
                            continue;                        

                        var n = FENVEZATransferInfoManager.Current.GetNext();

                        if (n == null)
                            continue;

                        try
                        {
                            FENVEZAFileMonitor.GetInstance(n.AccessCode, n.TransferMethod).TransferFile(n);
                        }
                        catch (Exception ex)
                        {
                            var msg = ex.ToString();
                            _logger.Error("### Error in transfer thread: " + Environment.NewLine + msg);
                            _TrySetFailed(n, msg);
                        }
                    }                    
                }
                catch (Exception ex)
                {
                    _logger.Error("### Error in TransferLoop: " + Environment.NewLine + ex.ToString());
                }
                finally
                {
                    Thread.Sleep(1000);
                }
            }
        }

        private static bool _CanStartNewTransfer()
        {
            // For example, with a limit of 2, two running instances give false and one gives true.
            return (FENVEZAFileMonitor.NumberOfInstances < _maxConcurrentJobs);
        }
        private static void _TrySetFailed(FENVEZATransferInfo transfer, String msg)
        {
            try
            {
                // The failure is recorded with a message key and the file name as its argument; if
                // recording it also fails, that error is only logged, so the loop keeps running.
                FENVEZATransferInfoManager.Current.SetFailed(transfer.AccessCode, "TransferFailed3MessageString", new[] { Path.GetFileName(transfer.FENVEZAFilePath) }, msg);
            }
            catch (Exception ex)
            {
                _logger.Error("### Failed to set transfer job as failed: " + Environment.NewLine + transfer.AccessCode + Environment.NewLine + transfer.FENVEZAFilePath + ex.ToString());
            }
        }

        #endregion private
    }
}
