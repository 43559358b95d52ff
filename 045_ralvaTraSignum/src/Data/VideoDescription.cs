/*
 * Describes the camera setup of a recording. CameraDescription holds one camera's address, port,
 * key, type, protocol and record flag, and derives the protocol from the address when none is
 * given. VideoDescription keeps an array of these and can append a low-quality stream entry for
 * each non-USB camera at construction. It picks cameras 1 and 2 by the fixed ports 5556 and 5557
 * and orders the remote-view list with USB cameras around the low-quality streams. Both types
 * define value equality over their fields.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Collections.Generic;
using Toolbox.Utils;
using ralvaTra.Patient.Extensions;

namespace ralvaTra.Signum.Data
{
    [DataContract]
    public class CameraDescription
    {
        public CameraDescription(String videoSource, int port, String camKey, bool record = true,
            CameraType type = CameraType.HQSaveToFile, bool tcpEnabled = false, String protocol = null)
        {
            this.CameraAddress = videoSource;
            this.Type = type;
            Port = port;
            CameraKey = camKey;
            Record = record;
            TCPEnabled = tcpEnabled;
            // An explicit protocol wins; otherwise it is derived from the video source string via
            // CameraStreamConnections.
            Protocol = protocol ?? CameraStreamConnections.GetProtocolFromConnectionString(videoSource);

        }

        [DataMember]
        public String CameraAddress { get; private set; }
        [DataMember]
        public CameraType Type { get; private set; }
        [DataMember]
        public int Port { get; private set; }
        [DataMember]
        public bool Record { get; set; }
        [DataMember]
        public String CameraKey { get; set; }
        public bool TCPEnabled
        {
            get;
            set;
        }
        [DataMember]
        public String Protocol { get; set; }

        /// <summary>
        /// Protocol, PTZStatus and IsSwitchingStream take no part in equality, and TCPEnabled is
        /// compared although it is not a DataMember.
        /// </summary>
        protected bool Equals(CameraDescription other)
        {
            return string.Equals(CameraAddress, other.CameraAddress)
                   && string.Equals(CameraKey, other.CameraKey)
                   && Type == other.Type && Port == other.Port
                   && Record == other.Record && TCPEnabled == other.TCPEnabled;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != this.GetType()) return false;
            return Equals((CameraDescription)obj);
        }

        /// <summary>
        /// Hashes only address, type, port and record, a subset of what Equals compares, so equal
        /// objects still produce equal hashes.
        /// </summary>
        public override int GetHashCode()
        {
            int hashCode = (CameraAddress != null ? CameraAddress.GetHashCode() : 0);
            hashCode = (hashCode * 397) ^ (int)Type;
            hashCode = (hashCode * 397) ^ Port;
            hashCode = (hashCode * 397) ^ Record.GetHashCode();
            return hashCode;
        }

        public enum CameraType
        {
            /// <summary>
            /// HQSaveToFile is 0 and LQStream is 1; Video and RemoteVideo are aliases of those same
            /// values, and External is 2.
            /// </summary>
            HQSaveToFile, LQStream,
            // The names the recorder server's recorder uses: its recorded cameras, and external sources (not recorded).
            Video = HQSaveToFile, External = 2,
            // The name the Acquire view models use for the streams a remote viewer shows.
            RemoteVideo = LQStream
        }

        public CameraDeviceStatus PTZStatus { get; set; }
        public bool IsSwitchingStream { get; set; }
    }

    [DataContract]
    public class VideoDescription : IInfoBase
    {
        /// <summary>
        /// Optional when deserializing and omitted when null, so data without this member reads as
        /// no split time.
        /// </summary>
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        private int? _videoFileSplitTime;

        public bool RecordCamera1
        {
            get
            {
                return Camera1?.Record ?? false;
            }
        }

        public bool RecordCamera2
        {
            get
            {
                return Camera2?.Record ?? false;
            }
        }

        public CameraDescription Camera1
        {
            get
            {
                // Cameras 1 and 2 are identified purely by port; with no matching entry these
                // return null, and RecordCamera1 and RecordCamera2 then report false.
                return CameraDescriptions.FirstOrDefault(c => c.Port == 5556);
            }
        }
        public CameraDescription Camera2
        {
            get
            {
                return CameraDescriptions.FirstOrDefault(c => c.Port == 5557);
            }
        }

        /// <summary>
        /// Creates part video files when the video file reaches time in minutes of recording
        /// </summary>
        public int? VideoFileSplitTimeMins
        {

            get { return _videoFileSplitTime; }
            set { _videoFileSplitTime = value; }
        }

        [DataMember]
        public CameraDescription[] CameraDescriptions { get; private set; }
        [DataMember]
        public CameraSetting[] CameraSettings { get; set; }
        [DataMember]
        public ResetVideoStreamEnum StreamToReset
        {
            get; set;
        }

        public VideoDescription(CameraDescription[] cameraDescriptions, bool addLQs = false)
        {
            // Returns early, so with null input CameraSettings is left null and StreamToReset
            // keeps its enum default.
            if (cameraDescriptions == null)
            {
                this.CameraDescriptions = new CameraDescription[0];
                return;
            }
            else
            {
                var res = new List<CameraDescription>(cameraDescriptions);
                if (addLQs)
                { 
                    // LQ ports count from 1 by position in the input, and the counter also
                    // advances for skipped cameras. For example, inputs [A, usb camera, C] give LQ
                    // entries on ports 1 and 3, each built from channel 2 of the source address
                    // and not recorded.
                    var port = 1;
                    foreach (var camera in cameraDescriptions)
                    {
                        if (camera.CameraAddress != null && camera.Protocol != "usb")
                        {
                            var lqAddress =  CameraStreamConnections.GetStreamStringForChannel(camera.CameraAddress, 2);
                            res.Add(new CameraDescription(lqAddress, port, camera.CameraKey, false, CameraDescription.CameraType.LQStream));
                        }
                        port++;
                    }
                }
                this.CameraDescriptions = res.ToArray();
            }

            this.CameraSettings = new CameraSetting[] { };
            this.StreamToReset = ResetVideoStreamEnum.None;
        }

        protected bool Equals(VideoDescription other)
        {
            // Both CameraSettings arrays must be non-null for equality; SequenceEqual uses each
            // element's Equals, so element order matters.
            return VideoFileSplitTimeMins.Equals(other.VideoFileSplitTimeMins) &&
                   CameraDescriptions.SequenceEqual(other.CameraDescriptions) &&
                   CameraSettings != null && other.CameraSettings != null &&  CameraSettings.SequenceEqual(other.CameraSettings) &&
                   StreamToReset.Equals(other.StreamToReset);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != this.GetType()) return false;
            return Equals((VideoDescription)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Only the split time and the camera descriptions feed the hash, which stays
                // consistent with Equals comparing more; unchecked lets the multiplication wrap on
                // overflow.
                var hashCode = VideoFileSplitTimeMins.GetHashCode();
                hashCode = (hashCode * 397) ^ (CameraDescriptions?.Aggregate(0, (h, c) => (h * 397) ^ (c?.GetHashCode() ?? 0)) ?? 0);
                return hashCode;
            }
        }

        public Guid InfoType
        {
            get { return InfoTypes.VideoDescription; }
        }
        
        public String UniqueId
        {
            // Every instance reports the same UniqueId, derived from its InfoType Guid.
            get { return InfoTypes.VideoDescription.ToString(); }
        }

        public object Clone()
        {
            return Tools.Clone(this);
        }

        public bool GetIsRecordingCameraFromPort(int port)
        {
            // The first entry with that port decides; an unknown port yields false.
            var cam = CameraDescriptions.FirstOrDefault(c => c.Port == port);
            return cam != null && cam.Record;
        }

        public List<CameraDescription> GetRemoteCameraDescriptionsOrdered()
        {
            var res = new List<CameraDescription>();
            // A USB Camera1 goes first, then every LQStream entry in array order, then a USB
            // Camera2; a non-USB Camera1 or Camera2 is represented only by whatever LQStream
            // entries exist.
            if (Camera1?.Protocol == "usb")
            {
                res.Add(Camera1);
            }

            res.AddRange(CameraDescriptions.Where(x => x.Type == CameraDescription.CameraType.LQStream));

            if (Camera2?.Protocol == "usb")
            {
                res.Add(Camera2);
            }
            return res;
        }
    }

}
