/*
 * Serves remote-control sessions as a RecorderWcfService that skips the base registration and sets
 * up its own receiver. The receiver is built without a session ID and is registered only if the
 * RecorderBuilder singleton is already initialized; otherwise the constructor throws
 * UnauthorizedAccessException and the session cannot start. Dispose releases the receiver through
 * CleanupReceiver and clears the builder reference.
 */
using System;
using System.ServiceModel;
using log4net;
using ralvaTra.Signum.Data.Packets;
using ralvaTra.Signum.Data;
using Toolbox.Utils;

namespace ralvaTra.Signum.RecorderServer.Logics
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class RemoteControlWcfService : RecorderWcfService
    {
        /// <summary>
        /// Instance logger for this class, separate from the base class's static one.
        /// </summary>
        ILog _logger = LogManager.GetLogger(typeof(RemoteControlWcfService));
        public RemoteControlWcfService()
            : base(false)
        {
            _logger.Debug("Constructor called");
            lock (_lock)
            {
                try
                {
                    // when a remote is inited we set the receiver as ServerDataReceiver(), 
                    // to become a normal and packets that is not sent to that receiver will be archived to file.  
                    _myReceiver = new ServerDataReceiver();

                    // Checked before GetInstance, so a remote session never initializes the
                    // singleton itself.
                    if (RecorderBuilder.SingletonInitialized == false)
                    {
                        throw new System.UnauthorizedAccessException("SingletonInitialized");
                    }

                    _recorderBuilder = RecorderBuilder.GetInstance();
                    RecorderBuilder.GetInstance().AddReceiver(_myReceiver);
                }
                catch (System.UnauthorizedAccessException)
                {
                    // The expected refusal is logged at Info level, and the exception is rethrown
                    // to the caller.
                    _logger.Info("RemoteControl Service requesting access when no Service Singleton has not been initialized, or no recording is ongoing");
                    throw;
                }
                catch (Exception ex)
                {
                    _logger.Error(ex);
                    throw;
                }
            }
        }
        

        // Must also clean up receivers here!
        public override void Dispose()
        {
            // Clearing the builder inside the lock makes a second Dispose do nothing.
            lock (_lock)
            {
                if (_recorderBuilder != null)
                {
                    _recorderBuilder.CleanupReceiver(_MyReceiver);
                    _recorderBuilder = null;
                }
            }
        }
    }
}
