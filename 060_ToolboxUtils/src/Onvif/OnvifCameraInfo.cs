/*
 * A plain bag of settable properties with no logic. Connection details come from the
 * three-argument constructor or from the setters. The camera-read values stay at their defaults
 * (false, 0 or null) until something assigns them.
 */
using System;
using System.Collections.Generic;

namespace Toolbox.Utils.Onvif
{
    /// <summary>
    /// Values OnvifDevice has read from one camera and keeps until a Force method reads them again.
    /// </summary>
    public class OnvifCameraInfo
    {
        public OnvifCameraInfo()
        {
        }

        /// <summary>
        /// Fills only the connection values. The parameterless constructor leaves even these null.
        /// </summary>
        public OnvifCameraInfo(string ip, string username, string password)
        {
            CameraIP = ip;
            Username = username;
            Password = password;
        }

        public string CameraIP { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public bool CameraHasPTZCapabilities { get; set; }
        public Tuple<int, int> CameraCurrentResolution { get; set; }
        public int CameraCurrentBitrate { get; set; }
        public List<Tuple<int, int>> CameraAvailableResolutions { get; set; }
        public Tuple<int, int> CameraBitrateRange { get; set; }
        public string CameraOSDName { get; set; }
        public string CameraOSDProfileToken { get; set; }
        public media.onvif.org.OSDPosConfiguration CameraOSDPosition { get; set; }
        public media.onvif.org.OSDReference CameraOSDVideoSourceConfigurationToken { get; set; }
    }
}
