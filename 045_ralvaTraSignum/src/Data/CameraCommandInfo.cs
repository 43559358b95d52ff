/*
 * Data contract that carries one camera command and its parameters: stream and connection details,
 * the requested resolution, bitrate and quality with the values on offer, camera settings, a PTZ
 * or settings action, a direction and a speed. Only members marked DataMember are serialized.
 * InfoType and UniqueId are computed, so they are left out.
 */
using ralvaTra.Patient.Extensions;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using uint32 = System.UInt32;

namespace ralvaTra.Signum.Data
{
    [DataContract]
    public class CameraCommandInfo : IInfoBase
    {
        /// <summary>
        /// Mostly for passing the iAmpControl unique camera name of the WM
        /// </summary>
        [DataMember]
        public string CameraOSDName
        {
            get;
            set;
        }

        [DataMember]
        public int Bitrate
        {
            get;
            set;
        }

        /// <summary>
        /// Quality is nullable, so a command can leave it unset, while Bitrate always has a value
        /// and is 0 when never assigned.
        /// </summary>
        [DataMember]
        public int? Quality
        {
            get;
            set;
        }

        [DataMember]
        public Tuple<int,int> AvailableBitrateRange
        {
            get;
            set;
        }

        [DataMember]
        public CameraResolutionEnum Resolution
        {
            get;
            set;
        }

        [DataMember]
        public List<CameraResolutionEnum> AvailableResolutions
        {
            get;
            set;
        }

        [DataMember]
        public CameraSetting[] Settings
        {
            get;
            set;
        }

        [DataMember]
        public string CameraUrl
        {
            get;
            set;
        }

        
        [DataMember]
        public CameraPTZCommandAction CameraPTZAction
        {
            get;
            set;
        }

        [DataMember]
        public CameraSettingsAction CameraSettingsAction
        {
            get;
            set;
        }

        [DataMember]
        public CameraPTDirection Direction
        {
            get;
            set;
        }

        [DataMember]
        public string IP
        {
            get;
            set;
        }

        [DataMember]
        public string Username
        {
            get;
            set;
        }

        [DataMember]
        public string Password
        {
            get;
            set;
        }

        [DataMember]
        public double Speed
        {
            get;
            set;
        }
        
        /// <summary>
        /// Returns the same fixed identifier for every instance.
        /// </summary>
        public Guid InfoType
        {
            get { return InfoTypes.CameraCommandInfo; }
        }

        /// <summary>
        /// A command has no identity (as PhoticCommandInfo); reading UniqueId throws.
        /// </summary>
        public string UniqueId
        {
            get { throw new NotImplementedException(); }
        }

    }
}
