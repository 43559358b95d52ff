/*
 * Tests the remote recording path end to end, plus one lookup in the no-video frame cache. The
 * first test hosts the recorder service over net.tcp on a free loopback port. A file server
 * wrapper backs the service and is fed from a temp file. A RemoteVideoRecorder client then opens
 * the source, saves, starts, closes and stops, and the test checks that no stream error was raised
 * and that the recording exists. The second test seeds the cache with a 640x480 frame and checks
 * that a 640x360 request does not get it.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Toolbox.FFWrapperCLI;
using Toolbox.VideoControl;
using Toolbox.VideoService;
using Xunit;

namespace Toolbox.Video.Tests
{
    public class RemoteVideoTests
    {
        [Fact]
        public void RecorderSourceStreamsFromHostedServiceAndStartsRecording()
        {
            // Port 0 makes the OS pick a free port; the listener is stopped at once so the service
            // host can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var uri = new Uri($"net.tcp://127.0.0.1:{port}/VideoService/");
            string source = Path.GetTempFileName();
            string target = source + ".rec";
            // 200000 zero bytes give the server something to stream; the recorded content is never
            // compared.
            File.WriteAllBytes(source, new byte[200000]);

            using (var server = new FFFileServerWrapper("Test.Server"))
            using (var remote = new FFRemoteWrapper("Test.Remote"))
            {
                server.SetSource(source);
                // The server wrapper goes into the host's argument array; the host is then
                // configured for the recorder contract and opened, in that order, before the
                // client connects.
                var host = new VideoServiceHost<VideoRecorderService>(new object[] { server }, typeof(VideoRecorderService), uri);
                host.ConfigureHost<IVideoRecorderService>();
                host.Open();
                try
                {
                    var video = new RemoteVideoRecorder<IVideoRecorderService>(remote, null);
                    Exception error = null;
                    // The handler keeps the last stream error so that the check after stopping can
                    // require it to be null.
                    video.VideoStreamError += (s, e) => error = e.Exception;
                    // All four sizes start at -1 and are passed by ref to OpenSource; the test
                    // asserts none of them.
                    int w = -1, h = -1, rw = -1, rh = -1;

                    Assert.True(video.OpenSource(uri.ToString(), ref w, ref h, ref rw, ref rh));
                    Assert.True(video.IsReady());
                    // One call at a time on the channel: Mono's net.tcp mixes up replies of calls that overlap.
                    video.SaveToVideoFile(target);
                    video.Start();
                    // Lets the recording run for 200 ms before the source is closed.
                    Thread.Sleep(200);
                    video.CloseSource();
                    video.StopVideoSave();

                    Assert.Null(error);
                    Assert.True(File.Exists(target));
                }
                finally
                {
                    // Runs even when an assertion fails; File.Delete does not throw for a file
                    // that does not exist, so a missing recording is fine here.
                    host.Close();
                    File.Delete(source);
                    File.Delete(target);
                }
            }
        }

        [Fact]
        public void NoVideoFrameOfOneHeightIsNotReturnedForAnotherHeightOfTheSameWidth()
        {
            // 640 * 480 * 3 / 2 = 460800 bytes.
            var frame = new byte[640 * 480 * 3 / 2];
            // Writes straight into the cache keyed by the (width, height) tuple, bypassing any
            // frame generation.
            FixedFrames._fixedFramesNoVideo[(640, 480)] = frame;

            Assert.Same(frame, FixedFrames.GetNoVideoUYV(640, 480, "No video"));
            // Same width, other height: the lookup must return null rather than the 640x480 frame,
            // so both dimensions are part of the key.
            Assert.Null(FixedFrames.GetNoVideoUYV(640, 360, "No video"));
        }
    }
}
