/*
 * Runs one work function on a BackgroundWorker and passes it a delegate that reports whether
 * cancellation was asked for. When the worker ends, the constructor's callback gets this object,
 * with any exception from the work in Error. Callers can also block on WaitForOperation until the
 * work returns.
 */
using System;
using System.ComponentModel;
using System.Threading;

namespace TrackIt
{
    public class DeviceOperationAsync
    {
        BackgroundWorker _bw;
        public delegate bool Cancel();
        public delegate void OperateFunction(Cancel cancel);
        public delegate void Completed(DeviceOperationAsync sender);
        Completed _completed;

        /// <summary>
        /// Set when the work function returns and never reset.
        /// </summary>
        ManualResetEvent _wait = new ManualResetEvent(false);

        // Error thrown by the last work function, or null if it finished without one.
        public Exception Error { get; private set; }

        public DeviceOperationAsync(Completed completed)
        {
            _completed = completed;

        }

        public void CancelOperation()
        {

            if (_bw != null)
            {
                _bw.CancelAsync();
            }

        }

        public void WaitForOperation()
        {
            // Waits up to 30,000 ms and returns the same way after a timeout. If the work threw,
            // the event is never set, so the full 30 s pass.
            _wait.WaitOne(30000);
        }

        public void Operate(OperateFunction of)
        {
            _bw = new BackgroundWorker();
            _bw.WorkerSupportsCancellation = true;

            _bw.DoWork += delegate
            {
                // The cancel delegate reads the live CancellationPending flag, so the work must
                // poll it to stop early.
                of(delegate { return _bw.CancellationPending; });
                _wait.Set();
            };

            _bw.RunWorkerCompleted += delegate(object sender, RunWorkerCompletedEventArgs e)
            {
                Error = e.Error;
                // Clearing the worker makes CancelOperation a no-op once the operation has
                // finished.
                _bw = null;
                if (_completed != null)
                {
                    _completed(this);
                }
            };

            _bw.RunWorkerAsync();





        }
    }
}
