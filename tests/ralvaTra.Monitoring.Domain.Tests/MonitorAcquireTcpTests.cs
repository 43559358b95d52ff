/*
 * Tests the WCF buses between the Acquire side and the central monitor over net.tcp on loopback. A
 * single RecordingMonitor instance is hosted once for the class and records IAmReady handles and
 * pings. The bus clients are moved to net.tcp endpoints with MoveToTcp before their first call.
 * The second test hosts a receive bus made without its constructor and checks that view-mode and
 * settings calls reach its events.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Threading;
using ralvaTra.Monitoring.Domain;
using ralvaTra.Monitoring.Domain.CM;
using ralvaTra.Monitoring.Domain.RC;
using Xunit;

namespace ralvaTra.Monitoring.Domain.Tests
{
    /// <summary>
    /// Stands in for the monitor-side service (ThumbnailViewModel of 009/052) and records what the
    /// Acquire-side bus sends.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class RecordingMonitor : ICentralMonitorConnector
    {
        /// <summary>
        /// Written by service calls on WCF threads, because ConcurrencyMode.Multiple allows
        /// concurrent calls, so updates go through Interlocked.
        /// </summary>
        public long ReadyHandle;
        public int Pings;
        public ThumbnailSettings Settings = new ThumbnailSettings { ShowVideo = true, ViewMode = RCViewMode.Split };

        public ThumbnailSettings GetThumbnailSettings() => Settings;
        public void IAmReady(long handle) => Interlocked.Exchange(ref ReadyHandle, handle);
        public void Ping() => Interlocked.Increment(ref Pings);
        public void Unpin() { }
        public void Pin() { }
        public void InspectionEvent() { }
        public void UnsuccessfulConnection() { }
        public void PushPackets(byte[] packets) { }
        public int GetCMProcessId() => 0;
    }

    public class MonitorAcquireTcpTests
    {
        // Mono has no net.pipe listener, so the buses' pipe endpoints are moved to net.tcp on
        // 127.0.0.1. The monitor host stays open for the whole run: WcfRemoteControlGetBus pings
        // every second and ends the process when a ping fails.
        private static readonly Guid CmGuid = Guid.NewGuid();
        private static readonly RecordingMonitor Monitor = new RecordingMonitor();
        /// <summary>
        /// Static fields start up in the order written: Monitor and CmPort must exist before
        /// OpenMonitorHost uses them.
        /// </summary>
        private static readonly int CmPort = FreePort();
        private static readonly ServiceHost CmHost = OpenMonitorHost();

        private static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        private static ServiceHost OpenMonitorHost()
        {
            var host = new ServiceHost(Monitor, new Uri($"net.tcp://127.0.0.1:{CmPort}/CM/"));
            host.AddServiceEndpoint(typeof(ICentralMonitorConnector), new NetTcpBinding(SecurityMode.None), CmGuid.ToString());
            host.Open();
            return host;
        }

        private static void MoveToTcp<T>(ClientBase<T> client, string address) where T : class
        {
            // Binding and address have to be replaced before the client's first call opens its
            // channel.
            client.Endpoint.Binding = new NetTcpBinding(SecurityMode.None);
            client.Endpoint.Address = new EndpointAddress(address);
        }

        [Fact]
        public void AcquireBus_SendsIAmReadyAndPings_AndReadsSettings()
        {
            Assert.Equal(CommunicationState.Opened, CmHost.State);
            var getBus = new WcfRemoteControlGetBus(CmGuid);
            MoveToTcp(getBus, $"net.tcp://127.0.0.1:{CmPort}/CM/{CmGuid}");

            getBus.IAmReady(4711);
            // The handle passed to IAmReady arrives unchanged at the monitor.
            Assert.Equal(4711, Interlocked.Read(ref Monitor.ReadyHandle));

            Assert.Equal(RCViewMode.Split, getBus.GetThumbnailSettings().ViewMode);

            // The bus pings on its own about once a second.
            var deadline = DateTime.UtcNow.AddSeconds(5);
            // Polls every 100 ms for up to 5 seconds until a ping has been counted.
            while (Volatile.Read(ref Monitor.Pings) == 0 && DateTime.UtcNow < deadline)
            {
                Thread.Sleep(100);
            }
            Assert.True(Monitor.Pings > 0);
        }

        [Fact]
        public void MonitorBus_SetViewMode_ReachesAcquireReceiveBus()
        {
            var rcGuid = Guid.NewGuid();
            int port = FreePort();
            // The receive bus's constructor opens a net.pipe host, which Mono cannot; the same
            // instance is hosted over net.tcp instead.
            var receiveBus = (WcfRemoteControlReceiveBus)FormatterServices.GetUninitializedObject(typeof(WcfRemoteControlReceiveBus));
            // A one-element array lets the handler store the mode, and it stays null if
            // SetViewMode never arrives.
            var received = new RCViewMode?[1];
            ThumbnailSettings receivedSettings = null;
            var done = new ManualResetEventSlim();
            receiveBus.SetViewMode += (s, mode) => { received[0] = mode; };
            // The settings call is sent second, so done signals that the last of the two calls has
            // been handled.
            receiveBus.SetThumbnailSettings += (s, settings) => { receivedSettings = settings; done.Set(); };

            var host = new ServiceHost(receiveBus, new Uri($"net.tcp://127.0.0.1:{port}/RC/{rcGuid}"));
            host.AddServiceEndpoint(typeof(IRemoteControlConnector), new NetTcpBinding(SecurityMode.None), rcGuid.ToString());
            host.Open();
            try
            {
                var cmBus = new CentralMonitorGetBus(rcGuid);
                // The client's address is the host base plus the endpoint's relative name, so the
                // guid appears twice.
                MoveToTcp(cmBus, $"net.tcp://127.0.0.1:{port}/RC/{rcGuid}/{rcGuid}");

                cmBus.SetViewMode(RCViewMode.OneMonitor);
                cmBus.SetThumbnailSettings(new ThumbnailSettings { ShowTrends = true, ViewMode = RCViewMode.StatusIndicatorsOnly });
                Assert.True(done.Wait(5000));
                // The client is closed before the assertions, once both calls have been handled.
                cmBus.Close();

                Assert.Equal(RCViewMode.OneMonitor, received[0]);
                Assert.True(receivedSettings.ShowTrends);
                Assert.Equal(RCViewMode.StatusIndicatorsOnly, receivedSettings.ViewMode);
            }
            finally
            {
                host.Close();
            }
        }
    }
}
