/*
 * Base connection logic for a device link. Connect starts a thread on _ConnectionMechanism, which
 * subclasses override. _PersistentConnect holds a lock on the communication object while
 * _ConnectToTrackit retries Open once a second until it connects or is told to stop. Asynchronous
 * device work goes through _OperateAsync, which runs it on a DeviceOperationAsync and tracks it in
 * _operations until its completion callback removes it, so CancelAllOperations can cancel what is
 * still listed. Status messages carry the mode, recording and headbox flags of the last known
 * TrackitStatus.
 */
using log4net;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace TrackIt
{
    /// <summary>
    /// Carries one result value of type T to the callbacks given to _AsyncWrapperFunc.
    /// </summary>
    public class ParamEventArgs<T> : EventArgs
    {
        public T t { get; set; }
    }

    public class ConnectionLogic : DeviceMessageHandler<ConnectionLogic>
    {
        /// <summary>
        /// Guarded by locking the list itself, since operations are added and removed from
        /// different threads.
        /// </summary>
        List<DeviceOperationAsync> _operations = new List<DeviceOperationAsync>();
        protected TrackitStatus _currentTrackitStatus;
        protected bool _forceUpdateCurrentTrackitStatus = false;
        protected object _trackitStatusLock = new object();
        protected static readonly ILog slogger = LogManager.GetLogger(typeof(ConnectionLogic));

        /// <summary>
        /// Must be set by a subclass before connecting or disconnecting; locking a null object
        /// throws ArgumentNullException.
        /// </summary>
        protected IDeviceCommunication _deviceCommunication = null;
        protected delegate R DeviceAction<R>(DeviceOperationAsync.Cancel cancel);
        protected volatile bool _runConnectionThread = false;
        protected volatile bool _connected = false;
        protected volatile bool _disconnect = false;
        protected bool _ignoreImpedanceMode = false;
        protected Thread _ConnectThread = null;

        protected ConnectionLogic()
        {
            // All four status bytes start at 0xFF.
            _currentTrackitStatus = new TrackitStatus((byte)0xFF, (byte)0xFF, (byte)0xFF, (byte)0xFF);
        }

        public virtual void Connect()
        {
            _runConnectionThread = true;
            _InfoMessage("Connection starting");
            _ConnectThread = new Thread(_ConnectionMechanism);
            _ConnectThread.Start();
        }

        protected virtual void _ConnectionMechanism()
        {
        }

        protected virtual bool _PersistentConnect()
        {
            _InfoMessage("Entering persist connect");
            _StatusMessage(DeviceConnectionStatus.Connecting, _currentTrackitStatus.Mode, _currentTrackitStatus.IsRecording, _currentTrackitStatus.HeadboxOn);

            lock (_deviceCommunication)
            {
                _InfoMessage("lock acquired");
                return _ConnectToTrackit();

            }
        }

        protected bool _ConnectToTrackit()
        {

            // Exits once connected, or when _runConnectionThread is false or _disconnect is true.
            // For example, two failed Opens then a success return true after about two seconds of
            // sleeps.
            while (_runConnectionThread && !_disconnect && !_connected)
            {
                try
                {
                    if (!_connected)
                    {
                        slogger.Info("Trying to connect to Aplifier");
                        _connected = _deviceCommunication.Open();

                        if (!_connected)
                        {
                            slogger.Info("Failed to connect to amplifier");
                            _InfoMessage("Failed to connect to: " + GetType()?.ToString());
                            // A failed Open is followed by Close, so the next attempt starts from
                            // a closed device.
                            _deviceCommunication.Close();
                            Thread.Sleep(1000);
                        }
                        else
                        {
                            slogger.Info("CONNECTED to Amplfier!");
                            // Each new connection marks the cached status as needing a forced
                            // update.
                            _forceUpdateCurrentTrackitStatus = true;
                        }
                    }

                }
                catch (Exception e)
                {
                    try
                    {
                        slogger.Info("Failed to connect to Amplifier, Closing Connection to Amplifier:\n" + e.Message);
                        _deviceCommunication.Close();

                    }
                    catch (Exception) { }
                    _connected = false;
                    Thread.Sleep(1000);
                    // The error is reported after the retry delay, and the loop then tries again.
                    _PropagateError(e);

                }
            }
            return _connected;
        }

        protected virtual bool _Disconnect()
        {
            bool res = false;
            _InfoMessage("Disconnecting from Amplifier");

            // Uses the same lock as _PersistentConnect, so a disconnect waits until a running
            // connect loop has ended.
            lock (_deviceCommunication)
            {
                _DebugMessage("\tlock acquired (Disconnecting)");
                _connected = false;
                res = _deviceCommunication.Close();

            }


            // Sent outside the lock, after the device has been closed.
            _StatusMessage(DeviceConnectionStatus.Disconnected, _currentTrackitStatus.Mode, _currentTrackitStatus.IsRecording, _currentTrackitStatus.HeadboxOn);
            return res;
        }

        protected DeviceOperationAsync _AsyncWrapperFunc<R>(EventHandler<ParamEventArgs<R>> cb, DeviceAction<R> f)
        {

            return _OperateAsync(delegate (DeviceOperationAsync.Cancel cancel)
           {
               try
               {

                   R res = f(cancel);
                   if (cb != null)
                   {
                       // Runs on the worker thread. An exception from f or from the callback goes
                       // to _PropagateError, so the operation's Error stays null.
                       cb(this, new ParamEventArgs<R>() { t = res });
                   }

               }
               catch (Exception e)
               {
                   _PropagateError(e);
               }

           }
            );
        }


        /// <summary>
        /// The operation is started first and then listed; _RemoveOperation unlists it on
        /// completion.
        /// </summary>
        protected DeviceOperationAsync _OperateAsync(DeviceOperationAsync.OperateFunction of)
        {
            DeviceOperationAsync async = new DeviceOperationAsync(_RemoveOperation);
            async.Operate(of);
            lock (_operations)
            {
                _operations.Add(async);
            }

            return async;

        }

        protected void _RemoveOperation(DeviceOperationAsync sender)
        {
            lock (_operations)
            {
                _operations.Remove(sender);
            }
        }

        /// <summary>
        /// Inside this class and its subclasses, Func&lt;T&gt; means this delegate, not
        /// System.Func.
        /// </summary>
        protected delegate T Func<T>();

        /// <summary>
        /// On an exception the message is logged and default(T) is returned, such as false for bool
        /// or null for a reference type.
        /// </summary>
        protected T _ExceptionWrapper<T>(Func<T> f)
        {
            T res;
            res = default(T);
            try
            {
                res = f();
            }
            catch (Exception e)
            {
                _InfoMessage("Error: " + e.Message);
            }
            return res;
        }

        protected bool CancelAllOperations()
        {
            lock (_operations)
            {
                _InfoMessage("Cancelling all operations");
                _operations.ForEach(o => o.CancelOperation());
                // Clearing drops every entry; completion callbacks that run later find nothing to
                // remove.
                _operations.Clear();
            }
            return true;
        }
    }
}
