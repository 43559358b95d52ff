/*
 * Named-pipe WCF client to the central monitor that ties this process's lifetime to it. Each call
 * wraps the channel in try/catch, and any exception is logged before Environment.Exit(0) ends the
 * process. A background loop started in the constructor pings every second, so a vanished monitor
 * also ends this process without any other call. Calling GetCMProcessId additionally watches the
 * monitor process and exits when it does. Message and reader quotas are raised to nearly
 * int.MaxValue so large packet batches pass the binding.
 */
using ralvaTra.Monitoring.Domain.CM;
using log4net;
using System;
using System.Diagnostics;
using System.Net.Sockets;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using System.Threading.Tasks;

namespace ralvaTra.Monitoring.Domain.RC
{
    public class WcfRemoteControlGetBus : ClientBase<ICentralMonitorConnector>, ICentralMonitorConnector, IRemoteControlGetBus
    {
        private ILog _logger = LogManager.GetLogger(typeof(WcfRemoteControlGetBus));

        /// <summary>
        /// WCF's default MaxReceivedMessageSize is 65,536 bytes. A 500 ms batch from
        /// PacketsForwarder can exceed that, so every size and quota limit is lifted to
        /// int.MaxValue - 1.
        /// </summary>
        public WcfRemoteControlGetBus(Guid instanceId) 
            : base(
                new NetNamedPipeBinding(NetNamedPipeSecurityMode.Transport)
                {
                    MaxReceivedMessageSize = int.MaxValue - 1,
                    MaxBufferPoolSize = int.MaxValue - 1,
                    MaxBufferSize = Int32.MaxValue - 1,
                    ReaderQuotas =
                    {
                        MaxArrayLength = int.MaxValue - 1,
                        MaxBytesPerRead = int.MaxValue - 1,
                        MaxDepth = int.MaxValue - 1,
                        MaxNameTableCharCount = int.MaxValue - 1,
                        MaxStringContentLength = int.MaxValue - 1
                    }
                }, 
                new EndpointAddress($@"net.pipe://localhost/CM/{instanceId}"))
        {
            // The loop starts before any caller uses the client. The first ping goes out after one
            // second, so a monitor that is not listening ends the process within about that time.
            StartCMPingMonitoring();
        }

        public ThumbnailSettings GetThumbnailSettings()
        {
            try
            {
                return Channel.GetThumbnailSettings();
            }
            catch (Exception e)
            {
                _logger.Error(e);
                // Exit does not return; the return statement only satisfies the method signature.
                Environment.Exit(0);

                return null;
            }
        }

        public void IAmReady(long handle)
        {
            try
            {
                Channel.IAmReady(handle);
            }
            catch (Exception e)
            {
                _logger.Error(e);
                Environment.Exit(0);
            }
        }

        public int GetCMProcessId()
        {
            try
            {
                var cmProcessId = Channel.GetCMProcessId();
                // Process monitoring starts as a side effect of this call, and each call attaches
                // another Exited handler.
                StartCMProcessMonitoring(cmProcessId);

                return cmProcessId;
            }
            catch (Exception e)
            {
                _logger.Error(e);
                Environment.Exit(0);

                return -1;
            }
        }

        public void Ping()
        {
            try
            {
                Channel.Ping();
            }
            catch (Exception e)
            {
                _logger.Error(e);
                // This is the path the one-second ping loop takes when the monitor stops
                // answering.
                _logger.Info("Cannot ping Central Monitor. Closing Acquire");
                Environment.Exit(0);
            }
        }

        public void Unpin()
        {
            try
            {
                Channel.Unpin();
            }
            catch (Exception e)
            {
                _logger.Error(e);
                Environment.Exit(0);
            }
        }

        public void Pin()
        {
            try
            {
                Channel.Pin();
            }
            catch (Exception e)
            {
                _logger.Error(e);
                Environment.Exit(0);
            }
        }

        public void InspectionEvent()
        {
            try
            {
                Channel.InspectionEvent();
            }
            catch (Exception e)
            {
                _logger.Error(e);
                Environment.Exit(0);
            }
        }

        public void UnsuccessfulConnection()
        {
            try
            {
                Channel.UnsuccessfulConnection();
            }
            catch (Exception e)
            {
                _logger.Error(e);
                Environment.Exit(0);
            }
        }

        public void PushPackets(byte[] packets)
        {
            try
            {
                Channel.PushPackets(packets);
            }
            catch (Exception e)
            {
                _logger.Error(e);
                Environment.Exit(0);
            }
        }

        private void StartCMPingMonitoring()
        {
            Task.Run(async () =>
            {
                while (true)
                {
                    // ConfigureAwait(false) keeps the continuation on the thread pool. The loop
                    // never ends on its own and stops only with the process.
                    await Task.Delay(1000).ConfigureAwait(false);

                    Ping();
                }
            });
        }

        private void StartCMProcessMonitoring(int cmProcessId)
        {
            try
            {
                // An id with no running process, such as -1, makes GetProcessById throw. The catch
                // below then exits.
                var cmProcess = Process.GetProcessById(cmProcessId);
                // Without EnableRaisingEvents the Exited event is never raised.
                cmProcess.EnableRaisingEvents = true;
                cmProcess.Exited += (object sender, EventArgs args) =>
                {
                    _logger.Info("Central monitor was closed. Closing Acquire");
                    Environment.Exit(0);
                };

                // The handler is attached first, so this check covers a monitor that exited before
                // subscription and leaves no gap between the two.
                if (cmProcess.HasExited)
                {
                    _logger.Info("Central monitor was closed. Closing Acquire");
                    Environment.Exit(0);
                }
            }
            catch (Exception e)
            {
                _logger.Error(e);
                Environment.Exit(0);
            }
        }
    }
}
