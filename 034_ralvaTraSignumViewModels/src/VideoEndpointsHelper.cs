using System;
using System.Collections.Generic;
using System.Linq;
using ralvaTra.Patient.ViewModels;
using ralvaTra.Signum.Data;

namespace ralvaTra.Signum.ViewModels
{
    /// <summary>
    /// Has the reader service open the video endpoints of an exam, one set per video stream, and
    /// keeps their addresses by stream number for the video players (player version 2).
    /// </summary>
    public class VideoEndpointsHelper : IDisposable
    {
        /// <summary>
        /// Endpoints per stream: one plays while the next file of the stream is opened on another.
        /// </summary>
        private const int _EndpointsPerStream = 2;

        private IReader _reader;

        public VideoEndpointsHelper(IReader reader, VideoSyncInfo videoSyncInfo, PatientStateManager patientState, ReaderStateManager state, Guid examId)
        {
            _reader = reader;
            // The video services use the certificate of the server the user logged in to.
            DnsIdentity = patientState?.LoginViewModel?.SelectedConnection?.Identity ?? string.Empty;
            Refresh(videoSyncInfo);
        }

        public IDictionary<ushort, IEnumerable<ExtendedUri>> Endpoints { get; private set; } = new Dictionary<ushort, IEnumerable<ExtendedUri>>();

        public string DnsIdentity { get; private set; }

        /// <summary>
        /// Opens endpoints for the distinct stream numbers of the sync info, in ascending order;
        /// the service numbers its sources 0..n-1 in that order.
        /// </summary>
        public void Refresh(VideoSyncInfo videoSyncInfo)
        {
            var streams = videoSyncInfo?.StreamNos?.Distinct().OrderBy(s => s).ToArray() ?? new ushort[0];
            var endpoints = new Dictionary<ushort, IEnumerable<ExtendedUri>>();
            if (streams.Length > 0 && _reader.SetVideoEndpointCount(streams.Length, _EndpointsPerStream))
            {
                _reader.OpenVideoEndpoints();
                for (int i = 0; i < streams.Length; i++)
                    endpoints[streams[i]] = _reader.GetVideoStreamEndpoints(i);
            }
            Endpoints = endpoints;
        }

        /// <summary>
        /// The endpoints themselves are closed with the exam (IReader.CloseAndCleanupVideo).
        /// </summary>
        public void Dispose()
        {
            _reader = null;
            Endpoints = new Dictionary<ushort, IEnumerable<ExtendedUri>>();
        }
    }
}
