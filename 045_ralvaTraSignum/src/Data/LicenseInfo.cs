using System;
using System.Runtime.Serialization;
using ralvaTra.Patient.Extensions;

namespace ralvaTra.Signum.Data
{
    /// <summary>
    /// License information distributed by the server.
    /// </summary>
    [DataContract]
    public class LicenseInfo : IInfoBase
    {
        /// <summary>
        /// The server provides a license for remote control of the lab PC.
        /// </summary>
        [DataMember]
        public bool HasRemoteControlLicense { get; set; }

        /// <summary>
        /// The server provides a license for the trend viewer.
        /// </summary>
        [DataMember]
        public bool HasTrendLicense { get; set; }

        /// <summary>
        /// The server provides a license for video recording.
        /// </summary>
        [DataMember]
        public bool HasVideoLicense { get; set; }

        /// <summary>
        /// The server provides a license for vital signs.
        /// </summary>
        [DataMember]
        public bool HasExtVitalSignsLicense { get; set; }

        /// <summary>
        /// The server provides a license for NIRS amplifiers.
        /// </summary>
        [DataMember]
        public bool HasNirsLicense { get; set; }

        /// <summary>
        /// The server provides a license for a specific serial number.
        /// </summary>
        [DataMember]
        public string RecorderSerialNumber { get; set; }

        /// <summary>
        /// The server provides a license for sleep staging.
        /// </summary>
        [DataMember]
        public bool HasSleepLicense { get; set; }

        /// <summary>
        /// The server provides a license for BSN.
        /// </summary>
        [DataMember]
        public bool HasBSNLicense { get; set; }

        /// <inheritdoc />
        public Guid InfoType
        {
            // The type key is fixed, and so is UniqueId below. Every license record shares one
            // identity, so a newer one is meant to stand in for the previous one rather than sit
            // beside it.
            get { return InfoTypes.LicenseInfo; }
        }

        /// <inheritdoc />
        public string UniqueId { get { return "InfoLicense"; } }
    }
}
