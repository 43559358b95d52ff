using System;
using System.Runtime.Serialization;
using ralvaTra.Patient.Extensions;

namespace ralvaTra.Signum.Data
{
    /// <summary>
    /// Software version of the backend system.
    /// </summary>
    [DataContract]
    public class SoftwareVersionInfo : IInfoBase
    {
        /// <summary>
        /// This field is not a data member, so it is not serialized and a deserialized copy has its
        /// own ID, not the sender's.
        /// </summary>
        private Guid _uniqueId;

        /// <summary>
        /// Constructor initializes guid.
        /// </summary>
        public SoftwareVersionInfo()
        {
            // Only the parameterless constructor assigns an ID. Objects built from a string or
            // from four numbers keep Guid.Empty, so they all share one UniqueId.
            _uniqueId = Guid.NewGuid();
        }

        /// <summary>
        /// Takes a version string of the form "Major.Minor.Build.Revision"
        /// as input.
        /// </summary>
        public SoftwareVersionInfo(string stringversion)
        {
            // System.Version throws on null, on malformed text, or when it has fewer than two or
            // more than four parts. For "5.2" Build and Revision come out as -1.
            var version = new Version(stringversion);
            Major = version.Major;
            Minor = version.Minor;
            Build = version.Build;
            Revision = version.Revision;
        }

        /// <summary>
        /// Major version.
        /// </summary>
        [DataMember]
        public int Major { get; set; }

        /// <summary>
        /// Minor version.
        /// </summary>
        [DataMember]
        public int Minor { get; set; }

        /// <summary>
        /// Build version.
        /// </summary>
        [DataMember]
        public int Build { get; set; }

        /// <summary>
        /// Revision number.
        /// </summary>
        [DataMember]
        public int Revision { get; set; }

        /// <summary>
        /// Info about connected hardware.
        /// </summary>
        [DataMember]
        public ConnectedAmplifierInfo ConnectedAmplifierInfo { get; set; }

        /// <summary>
        /// Constructs a version information object.
        /// </summary>
        public SoftwareVersionInfo(int major, int minor, int build, int revison)
        {
            // The values are not checked, so negative numbers pass through unchanged.
            Major = major;
            Minor = minor;
            Build = build;
            Revision = revison;
        }

        /// <inheritdoc />
        public Guid InfoType
        {
            get { return InfoTypes.SoftwareVersionInfo; }
        }

        /// <inheritdoc />
        public string UniqueId { get { return _uniqueId.ToString(); } }

        /// <summary>
        /// Version as a string.
        /// </summary>
        public string VersionAsString
        {
            // Each part is printed as it is, so a version parsed from "5.2" shows as "5.2.-1.-1".
            get { return Major + "." + Minor + "." + Build + "." + Revision; }
        }

        /// <inheritdoc />
        public override string ToString()
        {
            return VersionAsString;
        }
    }
}
