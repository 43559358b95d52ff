/*
 * Holds the overlay texts for missing video, no recording and connecting, plus how long images may
 * be absent. The default constructor takes that tolerance from a fresh SourceSettings'
 * packetTimeoutMs, read as milliseconds.
 */
using System;
using Toolbox.FFWrapperCLI;

namespace Toolbox.VideoControl
{
	public class VideoOutOfBoundsParams
	{
        public string noVideoText;
        public string notRecordingText;
        public string connectingText;
        public TimeSpan noImageTolerance;

        public VideoOutOfBoundsParams()
        {
            noVideoText = "No Video";
            notRecordingText = "Not Recording";
            connectingText = "Connected\nVideo appears shortly";
            double tolerance = (new SourceSettings ()).packetTimeoutMs;   //ms
            noImageTolerance = TimeSpan.FromMilliseconds(tolerance);
        }
        /// <summary>
        /// The tolerance argument comes before connecting here, unlike the field order.
        /// </summary>
        public VideoOutOfBoundsParams(string noVideo, string notRecording, TimeSpan tolerance, string connecting)
        {
            this.noVideoText = noVideo;
            this.notRecordingText = notRecording;
            this.noImageTolerance = tolerance;
            this.connectingText = connecting;
        }

	}
}
