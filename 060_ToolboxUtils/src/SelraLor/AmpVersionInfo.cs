/*
 * Data-contract record of an amplifier's names, serial numbers and firmware and FPGA version
 * strings.
 */
using System;
using System.Runtime.Serialization;

namespace Toolbox.Utils.SelraLor
{
    [DataContract]
    public struct AmpVersionInfo
    {
        [DataMember]
        public string amplifier_name;

        [DataMember]
        public string module_info;

        [DataMember]
        public string firmware_version;

        [DataMember]
        public string serial_number;

        /// <summary>
        /// The SDK major and minor versions are separate unsigned 16-bit numbers, while every other
        /// field here is a string.
        /// </summary>
        [DataMember]
        public UInt16 sdk_major_version;

        [DataMember]
        public UInt16 sdk_minor_version;

        [DataMember]
        public string monfw_version;

        [DataMember]
        public string module_serial;

        [DataMember]
        public string versions_fpgas;
    }
}
