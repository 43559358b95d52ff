using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Toolbox.Utils
{
    /// <summary>
    /// One camera as the recorder service reports it to the settings UI and takes it back to save.
    /// </summary>
    [DataContract]
    public class CameraSettingsModel
    {
        [DataMember] public string CameraKey { get; set; }
        [DataMember] public string CameraIP { get; set; }
        [DataMember] public string UserName { get; set; }
        [DataMember] public string Password { get; set; }
        [DataMember] public string CameraOSDName { get; set; }
        [DataMember] public string CameraType { get; set; }
        [DataMember] public string ConnectionString { get; set; }
        [DataMember] public CameraStatusEnum SetStatus { get; set; }
        [DataMember] public bool TCPEnabled { get; set; }
        [DataMember] public CameraQualityEnum Quality { get; set; }
        /// <summary>
        /// Qualities offered for this camera; starts with every quality, and the service removes
        /// those the camera does not support.
        /// </summary>
        [DataMember] public List<CameraQualityEnum> QualityList { get; set; } = Enum.GetValues(typeof(CameraQualityEnum)).Cast<CameraQualityEnum>().ToList();
        [DataMember] public bool Online { get; set; }
        [DataMember] public bool Deleted { get; set; }
        [DataMember] public TimeSpan TimeDifference { get; set; }
        [DataMember] public int? SyncShift { get; set; }
    }
}
