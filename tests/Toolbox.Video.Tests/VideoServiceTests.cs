/*
 * Tests the video play, recorder and flux-push services, both called in process and hosted over
 * net.tcp. Each test instance writes a 150000-byte temp .mp4 with a known byte pattern and deletes
 * it in Dispose. FreeTcpUri picks a loopback address, and ReadAll polls a packet reader until the
 * whole file has arrived. The tests check several behaviours: the play service returns the file's
 * bytes unchanged and reports end of file or a missing file through the wrapper's event callback.
 * The recorder broadcasts FileOpened and then VideoState to a duplex subscriber, a throwing flux
 * service surfaces as a stream error, and a recording creates its target file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading;
using Toolbox.FFWrapperCLI;
using Toolbox.VideoService;
using Xunit;

namespace Toolbox.Video.Tests
{
    /// <summary>
    /// xUnit builds a new instance for every test, so each test gets its own file, and disposes it
    /// afterwards to delete that file.
    /// </summary>
    public class VideoServiceTests : IDisposable
    {
        private readonly string _file;
        private readonly byte[] _content;

        public VideoServiceTests()
        {
            _file = Path.Combine(Path.GetTempPath(), "video-" + Guid.NewGuid() + ".mp4");
            // Each byte is i * 7 truncated to a byte. For example, i = 40 gives 280, which is
            // stored as 24. The pattern therefore varies, and lost or reordered packets fail the
            // equality check.
            _content = Enumerable.Range(0, 150000).Select(i => (byte)(i * 7)).ToArray();
            File.WriteAllBytes(_file, _content);
        }

        public void Dispose()
        {
            File.Delete(_file);
        }

        /// <summary>
        /// Port 0 lets the OS choose a free port. The listener is released before returning so the
        /// service host can bind it.
        /// </summary>
        private static Uri FreeTcpUri()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return new Uri($"net.tcp://127.0.0.1:{port}/VideoService/");
        }

        /// <summary>
        /// Calls read in a loop, appending each non-null packet and sleeping 10 ms on null, until
        /// at least length bytes are collected or 10 seconds pass. On timeout it returns a short
        /// array, and that array fails the caller's Assert.Equal.
        /// </summary>
        private static byte[] ReadAll(Func<byte[]> read, int length)
        {
            var data = new List<byte>();
            var until = DateTime.Now.AddSeconds(10);
            while (data.Count < length && DateTime.Now < until)
            {
                var packet = read();
                if (packet != null) data.AddRange(packet); else Thread.Sleep(10);
            }
            return data.ToArray();
        }

        [Fact]
        public void HostServesPlayServiceOverNetTcp()
        {
            var uri = FreeTcpUri();
            using (var wrapper = new FFPlayServerWrapper("Test.Play"))
            {
                var host = new VideoServiceHost<VideoPlayService>(new object[] { wrapper }, typeof(VideoPlayService), uri);
                host.ConfigureHost<IVideoPlayService>();
                host.Open();
                try
                {
                    // Security is off to match a binding with no security. The size and array
                    // quotas are raised to int.MaxValue because the default 65536-byte message
                    // limit could reject large packets.
                    var factory = new ChannelFactory<IVideoPlayService>(new NetTcpBinding(SecurityMode.None) { MaxReceivedMessageSize = int.MaxValue, ReaderQuotas = { MaxArrayLength = int.MaxValue } }, new EndpointAddress(uri));
                    var client = factory.CreateChannel();

                    Assert.True(client.OpenSource(_file));
                    Assert.True(client.StartStreamingVideo());
                    Assert.Equal(_content, ReadAll(client.ReadVideoPacket, _content.Length));
                    // The source is a plain byte file, so the service must not report audio.
                    Assert.False(client.IsAudio());

                    // The client factory is closed before the host, which is closed in the finally
                    // block.
                    factory.Close();
                }
                finally
                {
                    host.Close();
                }
            }
        }

        [Fact]
        public void PlayServiceOpensRecordedFileAndReportsEndOfFile()
        {
            using (var wrapper = new FFPlayServerWrapper("Test.Events"))
            {
                var messages = new List<FFMessageType>();
                var ended = new ManualResetEventSlim();
                // The callback records every message and sets ended on end of file. The list is
                // locked because the callback and the asserting thread both touch it.
                wrapper.RegisterFFEventCallback(args =>
                {
                    var msg = ((FFMessageEventArgs)args).message;
                    lock (messages) messages.Add(msg);
                    if (msg == FFMessageType.FF_END_OF_FILE) ended.Set();
                });
                var service = new VideoPlayService(wrapper);

                Assert.True(service.OpenSource(_file));
                Assert.True(service.StartStreamingVideo());
                Assert.Equal(_content, ReadAll(service.ReadVideoPacket, _content.Length));
                // All bytes have already been read; end of file must be reported within 5 s after
                // that.
                Assert.True(ended.Wait(5000));
                // Exactly one message is allowed, so the test also fails on any extra event during
                // the run.
                Assert.Equal(new[] { FFMessageType.FF_END_OF_FILE }, messages.ToArray());

                service.Cleanup();
                // After Cleanup, reading yields null rather than data or an exception.
                Assert.Null(service.ReadVideoPacket());
            }
        }

        [Fact]
        public void PlayServiceReportsMissingFile()
        {
            using (var wrapper = new FFPlayServerWrapper("Test.Missing"))
            {
                var messages = new List<FFMessageType>();
                wrapper.RegisterFFEventCallback(args => messages.Add(((FFMessageEventArgs)args).message));
                var service = new VideoPlayService(wrapper);

                Assert.False(service.OpenSource(_file + ".missing"));
                // Opening a missing file fails and raises exactly one FF_CONNECTION_FAILED.
                Assert.Equal(new[] { FFMessageType.FF_CONNECTION_FAILED }, messages.ToArray());
                // After the failed open, the engine cannot be started.
                Assert.False(wrapper.StartEngine());
            }
        }

        /// <summary>
        /// Duplex callback that stores each broadcast event under a lock and sets Received, so the
        /// test can wait for it.
        /// </summary>
        private class Callback : IVideoServiceCallback
        {
            public readonly List<VideoEventType> Events = new List<VideoEventType>();
            public readonly ManualResetEventSlim Received = new ManualResetEventSlim();

            public void VideoServiceEvent(VideoEventType broadcastEvent)
            {
                lock (Events) Events.Add(broadcastEvent);
                Received.Set();
            }
        }

        [Fact]
        public void RecorderBroadcastsFileOpenedToSubscribers()
        {
            var uri = FreeTcpUri();
            string target = _file + ".rec";
            using (var wrapper = new FFFileServerWrapper("Test.Broadcast"))
            {
                // The host receives both the file server wrapper and a VideoCallbackService
                // instance as service arguments.
                var host = new VideoServiceHost<VideoRecorderServiceCB>(new object[] { wrapper, new VideoCallbackService() }, typeof(VideoRecorderServiceCB), uri);
                host.ConfigureHost<IVideoRecorderServiceCB>();
                host.Open();
                try
                {
                    var callback = new Callback();
                    var factory = new DuplexChannelFactory<IVideoRecorderServiceCB>(new InstanceContext(callback), new NetTcpBinding(SecurityMode.None), new EndpointAddress(uri));
                    var client = factory.CreateChannel();
                    // Subscribing before the save lets this client receive the FileOpened event
                    // that the save triggers.
                    client.Subscribe();
                    client.SaveToVideoFile(target);

                    Assert.True(callback.Received.Wait(5000));
                    Assert.Equal(new[] { VideoEventType.FileOpened }, callback.Events.ToArray());
                    Assert.True(client.IsVideoSave(out bool pending));
                    // Reset so the next wait passes only on a new event, not on the earlier
                    // FileOpened.
                    callback.Received.Reset();
                    client.StopVideoSave();
                    Assert.True(callback.Received.Wait(5000));
                    // Events accumulate, so the second event must come after the first.
                    Assert.Equal(new[] { VideoEventType.FileOpened, VideoEventType.VideoState }, callback.Events.ToArray());
                    // Abort drops the duplex channel without a closing handshake.
                    factory.Abort();
                }
                finally
                {
                    host.Close();
                }
            }
            File.Delete(target);
        }

        /// <summary>
        /// Single instance mode is what lets ServiceHost accept the ready-made instance passed to
        /// it below.
        /// </summary>
        [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
        private class FailingFluxService : IFluxVideoService
        {
            /// <summary>
            /// Only AreClients fails; the other operations succeed. The exception reaches the
            /// client as a fault.
            /// </summary>
            public bool AreClients() { throw new InvalidOperationException("Flux server gone"); }
            public bool PushPacket(byte[] packet) { return true; }
            public void SetDimensions(int width, int height, int renderWidth, int renderHeight) { }
            public void SetAudioFormat(int rate, int bits, int channels) { }
        }

        [Fact]
        public void FluxPushReportsStreamErrorToSubscriberAfterConnect()
        {
            var uri = FreeTcpUri();
            var host = new ServiceHost(new FailingFluxService(), uri);
            host.AddServiceEndpoint(typeof(IFluxVideoService), new NetTcpBinding(SecurityMode.None), uri);
            host.Open();
            try
            {
                using (var wrapper = new FFFileServerWrapper("Test.Flux"))
                {
                    var push = new FluxPushVideo(wrapper);
                    var reported = new ManualResetEventSlim();
                    push.VideoStreamError += (s, e) => reported.Set();

                    // Connecting still returns true; the failure shows up afterwards through
                    // VideoStreamError.
                    Assert.True(push.ConnectStreamToFluxVideo(new ChannelFactory<IFluxVideoService>(new NetTcpBinding(SecurityMode.None), new EndpointAddress(uri)), _file));
                    Assert.True(reported.Wait(5000));
                }
            }
            finally
            {
                host.Close();
            }
        }

        [Fact]
        public void RecorderServiceRecordsToFileUntilStopped()
        {
            string target = _file + ".rec";
            using (var wrapper = new FFFileServerWrapper("Test.Record"))
            {
                // Runs the recorder service directly, with no host or channel.
                var service = new VideoRecorderService(wrapper);
                service.SaveToVideoFile(target);
                Assert.True(service.IsVideoSave(out bool pending));
                // Right after a save starts, no pending state is reported.
                Assert.False(pending);
                service.StopVideoSave();
                Assert.False(service.IsVideoSave(out pending));
                Assert.True(File.Exists(target));
            }
            // The recording is deleted only after the wrapper has been disposed.
            File.Delete(target);
        }
    }
}
