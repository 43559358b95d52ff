/*
 * Composite dictionary key pairing a vital-signs device type with an SPI data code. Two instances
 * are equal when both fields match and they share the exact runtime type, and the hash packs both
 * enum values into one integer so equal keys hash alike.
 */
using log4net;
using System;
using Toolbox.Library;
using System.Xml.Serialization;
using ralvaTra.Patient.Extensions;
using VitalSignsCommon;



namespace ralvaTra.Signum.Data.VitalSignsHelpers
{
    public class DeviceTypeAndSpiDataCode
    {
        public DeviceTypeAndSpiDataCode(VitalSignsDeviceType deviceType, SpiDataCode dataCode)
        {
            this.DeviceType = deviceType;
            this.DataCode = dataCode;
        }

        public VitalSignsDeviceType DeviceType { get; set; }
        public SpiDataCode DataCode { get; set; }

        public override int GetHashCode()
        {
            // If DeviceType casts to 2 and DataCode to 15, the hash is 2*10000+15 = 20015; equal
            // keys always give equal hashes, which Dictionary lookups rely on.
            return ((int)this.DeviceType * 10000) + (int)this.DataCode;
        }

        public override Boolean Equals(Object obj)
        {
            DeviceTypeAndSpiDataCode theOther = obj as DeviceTypeAndSpiDataCode;
            if (theOther == null)
            {
                return false;
            }

            if (Object.ReferenceEquals(this, theOther))
            {
                return true;
            }

            if (this.GetType() != theOther.GetType())
            {
                return false;
            }

            if (this.DeviceType != theOther.DeviceType ||
                this.DataCode != theOther.DataCode
                )
            {
                return false;
            }

            return true;
        }

        public override string ToString()
        {
            return this.DeviceType.ToString() + ", " + this.DataCode.ToString();
        }
    }
}
