/*
 * Holds identifying and version details for a connected amplifier, serialized as a data contract.
 * Callers use the Update methods to overwrite fields and learn whether anything changed. Equals
 * compares every field, treating strings as equal regardless of case. The connection type is
 * stored as a private int so its numeric value is what gets serialized.
 */
using System;
using System.Runtime.Serialization;

namespace ralvaTra.Signum.Data
{
    [DataContract]
    public class ConnectedAmplifierInfo
    {            
        /// <summary>
        /// Backing store for ConnectionType, kept as an int and marked as the data member so the
        /// enum travels as its integer value; the ConnectionType property itself is not serialized.
        /// </summary>
        [DataMember(IsRequired = false)]
        private int _connectionType;

        /// <summary>
        /// Sets the six amplifier identity fields; FirmwareVersion and PCUType stay null and
        /// ConnectionType stays at the enum value for 0.
        /// </summary>
        public ConnectedAmplifierInfo(string name, string serialNo, int id, int locId, string moduleSerialNo, string versionsFPGAs)
        {
            Name = name;
            SerialNo = serialNo;
            Id = id;
            LocId = locId;
            ModuleSerialNo = moduleSerialNo;
            VersionsFPGAs = versionsFPGAs;
        }

        /// <summary>
        /// Sets only the firmware version; every other field keeps its default.
        /// </summary>
        public ConnectedAmplifierInfo(string firmwareVersion)
        {
            FirmwareVersion = firmwareVersion;
        }

        public ConnectedAmplifierInfo()
        {}

        /// <summary>
        /// Update the Amplifier Info of this Cap Config Object
        /// </summary>
        public bool UpdateAmplifierInfo(string name, string serialNo, int? id, int?locId, string moduleSerialNo, string versionsFPGAs)
        {
            // Uses plain string inequality, which is case-sensitive, so a case-only difference
            // counts as a change here even though Equals would treat the two values as equal.
            if ((Name != name) ||
                (SerialNo != serialNo) ||
                (Id != id) ||
                (LocId != locId) ||
                (ModuleSerialNo != moduleSerialNo) ||
                (VersionsFPGAs != versionsFPGAs))
            {
                // When any single field differs, all six are overwritten together, so a field that
                // was already equal is simply reassigned its current value.
                Name = name;
                SerialNo = serialNo;
                Id = id;
                LocId = locId;
                ModuleSerialNo = moduleSerialNo;
                VersionsFPGAs = versionsFPGAs;

                return true;
            }

            return false;
        }

        public bool UpdateFirmwareVersion(string firmwareVersion)
        {
            // The same change-detection pattern as UpdateAmplifierInfo, applied to one field: it
            // assigns and returns true only when the value differs.
            if (FirmwareVersion != firmwareVersion)
            {
                FirmwareVersion = firmwareVersion;
                return true;
            }

            return false;
        }

        public bool UpdatePCUType(string pcuType)
        {
            if (PCUType != pcuType)
            {
                PCUType = pcuType;
                return true;
            }

            return false;
        }
        
        public bool UpdateConnectionType(AmplifierConnectionType connectionType)
        {
            // Compares through the property, so the stored int is cast back to the enum before the
            // comparison.
            if (ConnectionType != connectionType)
            {
                ConnectionType = connectionType;
                return true;
            }

            return false;
        }

        [DataMember(IsRequired = false)]
        public string FirmwareVersion { get; set; }

        [DataMember(IsRequired = false)]
        public string SerialNo { get; set; }

        [DataMember(IsRequired = false)]
        public string Name { get; set; }

        [DataMember(IsRequired = false)]
        public int? Id { get; set; }

        [DataMember(IsRequired = false)]
        public int? LocId { get; set; }

        public AmplifierConnectionType ConnectionType
        {
            get { return (AmplifierConnectionType)_connectionType; }
            set { _connectionType = (int)value; }
        }

        [DataMember(IsRequired = false)]
        public string PCUType { get; set; }

        [DataMember(IsRequired = false)]
        public string ModuleSerialNo { get; set; }

        [DataMember(IsRequired = false)]
        public string VersionsFPGAs { get; set; }

        public override string ToString()
        {
            // Builds a pipe-separated "Key:value" string; PCUType and ConnectionType are not
            // included, and a null field appears as an empty value.
            return "FirmwareVersion:" + FirmwareVersion + "|SerialNo:" + SerialNo + "|Name:" + Name + "|Id:" + Id + "|LocId:" + LocId + "|ModuleSerialNo:" + ModuleSerialNo + "|VersionsFPGAs:" + VersionsFPGAs;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            ConnectedAmplifierInfo conAmpInfo = obj as ConnectedAmplifierInfo;
            if (conAmpInfo == null)
            {
                return false;
            }

            // Each of these pre-checks returns false when exactly one side is null, so in the
            // nested block below the case-insensitive Equals calls are never made on a null
            // receiver.
            if ((FirmwareVersion == null && conAmpInfo.FirmwareVersion != null) ||
                (FirmwareVersion != null && conAmpInfo.FirmwareVersion == null))
            {
                return false;
            }

            if ((SerialNo == null && conAmpInfo.SerialNo != null) ||
                (SerialNo != null && conAmpInfo.SerialNo == null))
            {
                return false;
            }

            if ((Name == null && conAmpInfo.Name != null) ||
                (Name != null && conAmpInfo.Name == null))
            {
                return false;
            }

            if ((PCUType == null && conAmpInfo.PCUType != null) ||
                (PCUType != null && conAmpInfo.PCUType == null))
            {
                return false;
            }

            if ((ModuleSerialNo == null && conAmpInfo.ModuleSerialNo != null) ||
                (ModuleSerialNo != null && conAmpInfo.ModuleSerialNo == null))
            {
                return false;
            }

            if ((VersionsFPGAs == null && conAmpInfo.VersionsFPGAs != null) ||
                (VersionsFPGAs != null && conAmpInfo.VersionsFPGAs == null))
            {
                return false;
            }

            //True if both FirmwareVersion are null or both have same value.
            if ((FirmwareVersion == null && conAmpInfo.FirmwareVersion == null) || FirmwareVersion.Equals(conAmpInfo.FirmwareVersion, StringComparison.InvariantCultureIgnoreCase))
            {
                //True if both SerialNo are null or both have same value.
                if ((SerialNo == null && conAmpInfo.SerialNo == null)|| SerialNo.Equals(conAmpInfo.SerialNo, StringComparison.InvariantCultureIgnoreCase))
                {
                    //True if both Name are null or both have same value.
                    if ((Name == null && conAmpInfo.Name == null) || Name.Equals(conAmpInfo.Name, StringComparison.InvariantCultureIgnoreCase))
                    {
                        //True if both PCUType are null or both have same value.
                        if ((PCUType == null && conAmpInfo.PCUType == null) || PCUType.Equals(conAmpInfo.PCUType, StringComparison.CurrentCultureIgnoreCase))
                        {
                            //True if both ModuleSerialNo are null or both have same value.
                            if ((ModuleSerialNo == null && conAmpInfo.ModuleSerialNo == null) || ModuleSerialNo.Equals(conAmpInfo.ModuleSerialNo, StringComparison.InvariantCultureIgnoreCase))
                            {
                                //True if both VersionsFPGAs are null or both have same value.
                                if ((VersionsFPGAs == null && conAmpInfo.VersionsFPGAs == null) || VersionsFPGAs.Equals(conAmpInfo.VersionsFPGAs, StringComparison.InvariantCultureIgnoreCase))
                                {
                                    // Id and LocId are nullable, so lifted equality treats two
                                    // nulls as equal and a null against a value as unequal.
                                    if (Id == conAmpInfo.Id && LocId == conAmpInfo.LocId && ConnectionType == conAmpInfo.ConnectionType)
                                    {
                                        return true;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return false;
        }
    }
}
