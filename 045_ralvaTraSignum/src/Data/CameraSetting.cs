/*
 * Holds one camera's identity, credentials, address and stream options as a serializable data
 * contract, and assembles from them the connection string used to open its stream. Equality
 * compares identity, address, credentials and stream fields, while the hash mixes only the guid,
 * key and IP, a subset of those, so equal settings always hash alike. CopyStreamProperties
 * transfers just the stream-shaping values between two settings, and Clone delegates to
 * Tools.Clone.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using ralvaTra.Patient.Extensions;
using Toolbox.Utils;

namespace ralvaTra.Signum.Data
{
    /// <summary>
    ///     Kamera nastavení
    /// </summary>
    [DataContract]
    public class CameraSetting : ISettingsInfo
    {
        public override string ToString()
        {
            // A null CameraIP prints as the literal text "Null" instead of an empty slot.
            return string.Format("Camera IP: {0}, set status: {1}",
                CameraIP == null ? "Null" : CameraIP.ToString(), SetStatus);
        }

        #region Properties

        /// <summary>
        ///     Guid jednoznačný, ale prozatím je potřeba manuálně nastavit
        /// </summary>
        [DataMember]
        public Guid CameraGuid { get; set; }

        /// <summary>
        ///     Popisek
        /// </summary>
        [DataMember]
        public string CameraKey { get; set; }

        /// <summary>
        ///     Protokol pro přístup ke streamování (viz InstructionalValues)
        /// </summary>
        [DataMember]
        public string Protocol { get; set; }

        /// <summary>
        ///     Uživatelské jméno
        /// </summary>
        [DataMember]
        public string Username { get; set; }

        /// <summary>
        ///     Heslo
        /// </summary>
        [DataMember]
        public string Password { get; set; }

        /// <summary>
        ///     IP Adresa nebo COM adresa
        /// </summary>
        [DataMember]
        public string CameraIP { get; set; }

        /// <summary>
        ///     Port
        /// </summary>
        [DataMember]
        public int? CameraPort { get; set; }

        /// <summary>
        ///     Rychlost přenosu
        /// </summary>
        [DataMember]
        public int? CameraBitrate { get; set; }

        /// <summary>
        ///     Kvalita kompromisu rychlost x kvalita
        /// </summary>
        [DataMember]
        public int? CameraQuality { get; set; }

        [DataMember]
        public CameraSetStatusEnum SetStatus { get; set; }

        [DataMember]
        public CameraResolutionProperty CameraResolution { get; set; }

        [DataMember]
        public string CameraOSDName { get; set; }

        [DataMember]
        public string CameraStreamString { get; set; }

        [DataMember]
        public bool TCPEnabled { get; set; }

        /// <summary>
        ///     Slouží k synchronizaci videa a kamery z důvodu rozdílného latence (v případě, že frameRate > 20fps),
        ///     zadává se (v ms)
        /// </summary>
        [DataMember]
        public int? VideoCameraSyncShift { get; set; }

        [DataMember]
        public bool? WriteSPSPPSToHeader { get; set; }

        public string StreamConnectionString =>
            Protocol == "usb"
                ? CameraStreamString
                : $"{Protocol}://{(string.IsNullOrEmpty(Username) && string.IsNullOrEmpty(Password) ? "" : Username + ":" + Password + "@")}{CameraIP}{
                    (CameraPort.HasValue ? ":" + CameraPort : "")
                }{((!string.IsNullOrEmpty(CameraStreamString) && CameraStreamString.FirstOrDefault().ToString() == "/") ? CameraStreamString : ("/" + CameraStreamString))}";

        #endregion

        public void SubscribeToChange()
        {
        }

        public void PreApply()
        {
        }

        #region INamedInfo

        public event PropertyChangedEventHandler PropertyChanged;

        public string Name => CameraKey;

        /// <summary>
        /// Every instance reports the same fixed type id from InfoTypes.
        /// </summary>
        public Guid InfoType => InfoTypes.CameraSettingInfo;

        /// <summary>
        /// The unique id is the guid's string form, so settings left with an unset guid share one
        /// id.
        /// </summary>
        public string UniqueId => CameraGuid.ToString();

        #endregion

        public object Clone()
        {
            return Tools.Clone(this);
        }

        /// <summary>
        /// Protocol, CameraPort, CameraQuality and SetStatus are not compared. CameraResolution is
        /// dereferenced on both sides, so both must be non-null before comparing.
        /// </summary>
        protected bool Equals(CameraSetting other)
        {
            return CameraGuid.Equals(other.CameraGuid) &&
                   string.Equals(CameraKey, other.CameraKey) && string.Equals(CameraIP, other.CameraIP) &&
                   string.Equals(Username, other.Username) && Password == other.Password &&
                   string.Equals(CameraStreamString, other.CameraStreamString) && CameraResolution.CameraResolution == other.CameraResolution.CameraResolution &&
                   CameraBitrate == other.CameraBitrate && string.Equals(CameraOSDName, other.CameraOSDName) && TCPEnabled == other.TCPEnabled &&
                   VideoCameraSyncShift == other.VideoCameraSyncShift && WriteSPSPPSToHeader == other.WriteSPSPPSToHeader;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Exact runtime type match, so a derived instance never equals a base one.
            if (obj.GetType() != GetType()) return false;
            return Equals((CameraSetting)obj);
        }

        public override int GetHashCode()
        {
            // Unchecked lets the multiply by 397 wrap on overflow instead of throwing.
            unchecked
            {
                var hashCode = CameraGuid.GetHashCode();
                hashCode = (hashCode * 397) ^ (CameraKey != null ? CameraKey.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (CameraIP != null ? CameraIP.GetHashCode() : 0);
                return hashCode;
            }
        }

        /// <summary>
        /// Only the four stream-shaping fields are copied; guid, key, address, credentials and
        /// protocol keep their current values.
        /// </summary>
        public void CopyStreamProperties(CameraSetting other)
        {
            CameraStreamString = other.CameraStreamString;
            CameraResolution = other.CameraResolution;
            CameraBitrate = other.CameraBitrate;
            CameraQuality = other.CameraQuality;
        }

        public DateTime? LastUpdated
        {
            // Each read returns the current local time, and the setter discards whatever is
            // assigned.
            get => DateTime.Now;
            set { }
        }

        public bool IsUSB()
        {
            return Protocol == "usb";
        }

        /// <summary>
        /// The null-coalescing chain skips only nulls, so an empty OSD name is still chosen over
        /// the IP.
        /// </summary>
        public string DisplayName => CameraOSDName ?? CameraIP ?? CameraKey;
    }
}
