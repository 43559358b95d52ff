/*
 * Hosts a WCF configuration service that sets up named-pipe video endpoints for one client
 * instance id. A client calls SetVideoEndpointCount to build the address map, may read it back
 * through GetVideoStreamEndpoints, and then calls OpenVideoEndpoints to start one VideoPlayService
 * host per address, each with its own FFPlayServerWrapper. CloseAndCleanupVideo disposes those
 * hosts on a background task. Closed hosts, a faulted client channel and the cleanup task each
 * lower the shared Logics.running counter, which Program polls to decide when the process exits.
 */
using ralvaTra.Signum.Data;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading.Tasks;
using Toolbox.FFWrapperCLI;
using Toolbox.VideoService;
using Toolbox.VideoServiceLogics;

namespace VideoLaunch32
{
    /// <summary>
    /// One object serves every call, possibly on several threads at once, so the fields below are
    /// shared by all callers; a ServiceHost built from an existing object, as Logics does, requires
    /// the Single mode.
    /// </summary>
    [ServiceBehavior(
        InstanceContextMode = InstanceContextMode.Single,
        ConcurrencyMode = ConcurrencyMode.Multiple
    )]

    public class ConfigureVideoService
        : IConfigureVideoService
    {
        /// <summary>
        /// Pairs one hosted VideoPlayService endpoint with the ffplay wrapper handed to it, and
        /// tears both down on Dispose.
        /// </summary>
        private class _VideoSource
                : IDisposable
        {
            private VideoServiceHost<VideoPlayService> _videoHost;
            private object[] _params;
            private FFPlayServerWrapper _ffplay;

            public _VideoSource(System.ServiceModel.EndpointAddress address, FFPlayServerWrapper ffplay)
            {
                _ffplay = ffplay;
                _params = new object[] { _ffplay };
                _videoHost = new VideoServiceHost<VideoPlayService>(_params, typeof(VideoPlayService), true, address.Uri);
                _videoHost.ConfigureNamedPipeHost<IVideoPlayService>();
                _videoHost.Opened += _Opened;
                _videoHost.Faulted += _Faulted;
                _videoHost.Closed += _videoHost_Closed; ;
                _videoHost.UnknownMessageReceived += _UnknownMessageReceived;
                // The host is opened inside the constructor, so an instance that constructs
                // without throwing is already listening.
                _videoHost.Open();
            }

            private void _videoHost_Closed(object sender, EventArgs e)
            {
                // Each video host that closes lowers the process-wide counter that Program's wait
                // loop polls.
                System.Threading.Interlocked.Decrement(ref Logics.running);
            }

            private void _UnknownMessageReceived(object sender, System.ServiceModel.UnknownMessageReceivedEventArgs e)
            {
            }

            private void _Faulted(object sender, EventArgs e)
            {
            }

            private void _Opened(object sender, EventArgs e)
            {
            }

            /// <summary>
            /// The engine is stopped and its source closed before the host goes down. Close waits
            /// at most one second, Abort follows, and exceptions from the host and from the
            /// wrapper's Dispose are swallowed.
            /// </summary>
            public void Dispose()
            {
                _ffplay.StopEngine();
                _ffplay.CloseSource();
                try
                {
                    _videoHost.Close(TimeSpan.FromSeconds(1));
                    _videoHost.Abort();
                }
                catch { }
                _videoHost = null;
                try
                {
                    _ffplay.Dispose();
                }
                catch { }
                _ffplay = null;
            }
        }

        /// <summary>
        /// Maps a stream index, 0 to streamCount-1, to that stream's endpoint addresses; it is
        /// rebuilt on every SetVideoEndpointCount call.
        /// </summary>
        private Dictionary<Int32, List<System.ServiceModel.EndpointAddress>> _sourceEndpoints;
        private List<_VideoSource> _sources;

        private static ILog _logger = LogManager.GetLogger(typeof(ConfigureVideoService));

        //Per isntance data
        private System.Guid _instanceId;

        /// <summary>
        /// Putting the instance id into every pipe address keeps the addresses of different
        /// instance ids apart. Logics constructs this object outside any WCF call, where
        /// OperationContext.Current is null, so no Closed handler is attached in that case.
        /// </summary>
        public ConfigureVideoService(System.Guid instanceId)
        {
            _instanceId = instanceId;
            if (OperationContext.Current != null && OperationContext.Current.InstanceContext != null)
            {
                OperationContext.Current.InstanceContext.Closed += InstanceContext_Closed;
            }
        }

        private void InstanceContext_Closed(object sender, EventArgs e)
        {
            _logger.Info("InstanceContext_Closed");
            CloseAndCleanupVideo();
        }

        public bool SetVideoEndpointCount(Int32 streamCount, Int32 endpointCount)
        {
            _logger.InfoFormat("SetVideoEndpointCount({0}, {1})", streamCount, endpointCount);

            _sourceEndpoints = new Dictionary<Int32, List<System.ServiceModel.EndpointAddress>>();
            string addressFormat = "{0}/{1}/{2}";

            for (Int32 i = 0; i < streamCount; ++i)
            {
                var endpoints = new List<System.ServiceModel.EndpointAddress>();
                for (Int32 j = 0; j < endpointCount; ++j)
                {
                    var address = new System.ServiceModel.EndpointAddress("net.pipe://localhost/VideoSources/" + string.Format(addressFormat, _instanceId, i, j));
                    _logger.Info("Creating video endpoint address: " + address);
                    endpoints.Add(address);
                }
                _sourceEndpoints.Add(i, endpoints);
            }

            return true;
        }

        public ExtendedUri[] GetVideoStreamEndpoints(int sourceIndex)
        {
            _logger.InfoFormat("GetVideoStreamEndpoints({0})", sourceIndex);
            // Only the upper bound is checked, so an index at or past the stream count yields an
            // empty array.
            if (sourceIndex >= _sourceEndpoints.Count)
            {
                return new ExtendedUri[0];
            }
            var uris = from s in _sourceEndpoints[sourceIndex] select s.Uri;
            var extendedUris = new List<ExtendedUri>();
            foreach (var uri in uris)
            {
                // Each call tags every URI with a fresh GUID, so repeated calls return different
                // ids for the same addresses.
                extendedUris.Add(uri.ToExtendedUri(Guid.NewGuid()));
            }
            return extendedUris.ToArray();
        }

        public void OpenVideoEndpoints()
        {
            // Attaching the handler is best effort, and any error from the operation context is
            // ignored.
            try { System.ServiceModel.OperationContext.Current.Channel.Faulted += Channel_Faulted; }
            catch { }
            _logger.InfoFormat("OpenVideoEndpoints()");
            // Replaces the source list and reads _sourceEndpoints, so SetVideoEndpointCount must
            // run first.
            _sources = new List<_VideoSource>();
            foreach (var kv in _sourceEndpoints)
            {
                foreach (var endpoint in kv.Value)
                {
                    // _CreateEndpoint catches and logs its own exceptions, so an address whose
                    // host fails to start gets no source and the loop goes on.
                    try
                    {
                        _CreateEndpoint(endpoint);
                    }
                    catch (Exception ex)
                    {
                        _logger.Error(ex);
                        throw new FaultException(ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// A faulted client channel counts as one more end of activity for the process.
        /// </summary>
        private void Channel_Faulted(object sender, EventArgs e)
        {
            System.Threading.Interlocked.Decrement(ref Logics.running);
        }

        private void _CreateEndpoint(System.ServiceModel.EndpointAddress address)
        {
            try
            {
                // Each wrapper is named "Reader." plus the current process id, for example
                // "Reader.4120". Every source created by one process therefore gets the same name.
                var currentId = System.Diagnostics.Process.GetCurrentProcess().Id;

                var videoSource = new _VideoSource(address, new FFPlayServerWrapper("Reader."+ currentId.ToString()));

                _sources.Add(videoSource);
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        /// <summary>
        /// Returns at once. A task waits two seconds, then disposes each source under a lock on the
        /// list, logging per-source errors so the rest are still disposed. It clears the list and
        /// decrements the running counter at the end.
        /// </summary>
        public void CloseAndCleanupVideo()
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    System.Threading.Thread.Sleep(2000);
                    _logger.Info("CloseAndCleanupVideo()");
                    lock (_sources)
                    {
                        if (_sources == null)
                        {
                            System.Threading.Interlocked.Decrement(ref Logics.running);
                            return;
                        }
                        foreach (var videoSource in _sources)
                        {
                            try
                            {
                                videoSource.Dispose();
                            }
                            catch (Exception ex)
                            {
                                _logger.Error(ex);
                            }
                        }
                        _sources.Clear();
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error(ex);
                }
                System.Threading.Interlocked.Decrement(ref Logics.running);
            });
        }

        /// <summary>
        /// Liveness check for clients; it returns true whenever the service answers.
        /// </summary>
        public bool Ping()
        {
            return true;
        }
    }
}
