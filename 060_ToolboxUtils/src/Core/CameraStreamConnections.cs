using System;
using System.Text.RegularExpressions;

namespace Toolbox.Utils
{
    /// <summary>
    /// Stream strings and ONVIF service addresses of the supported network cameras. A camera type
    /// is told from its stream string: HikVision streams end in "Streaming/Channels/1NN" (101 main,
    /// 102 sub), Amcrest streams in "cam/realmonitor?channel=1&amp;subtype=N" (0 main, 1 sub); a
    /// string without a scheme is a USB device; anything else is "Other".
    /// </summary>
    public static class CameraStreamConnections
    {
        public const string HikVision = "HikVision";
        public const string Amcrest = "Amcrest";
        public const string Usb = "usb";
        public const string Other = "Other";

        public const int ChannelMain = 1;
        public const int ChannelSub = 2;

        private static readonly Regex _hikVisionChannel = new Regex(@"Streaming/Channels/(\d)0(\d)", RegexOptions.IgnoreCase);
        private static readonly Regex _amcrestSubtype = new Regex(@"cam/realmonitor\?channel=\d+&subtype=(\d)", RegexOptions.IgnoreCase);

        public static string GetCameraTypeFromString(string stream)
        {
            if (IsHikvision(stream))
                return HikVision;
            if (IsAmcrest(stream))
                return Amcrest;
            return GetProtocolFromConnectionString(stream) == Usb ? Usb : Other;
        }

        public static bool IsHikvision(string stream)
        {
            return stream != null && _hikVisionChannel.IsMatch(stream);
        }

        public static bool IsAmcrest(string stream)
        {
            return stream != null && _amcrestSubtype.IsMatch(stream);
        }

        /// <summary>
        /// Scheme of a stream address ("rtsp", "http"); a string without a scheme is a USB device.
        /// </summary>
        public static string GetProtocolFromConnectionString(string connectionString)
        {
            int index = connectionString?.IndexOf("://", StringComparison.Ordinal) ?? -1;
            return index > 0 ? connectionString.Substring(0, index).ToLowerInvariant() : Usb;
        }

        /// <summary>
        /// Stream path of a new camera of the given type, on its main channel.
        /// </summary>
        public static string GetDefaultCameraStreamString(string cameraType)
        {
            switch (cameraType)
            {
                case HikVision: return "Streaming/Channels/101";
                case Amcrest: return "cam/realmonitor?channel=1&subtype=0";
                default: return string.Empty;
            }
        }

        /// <summary>
        /// The same stream on another channel (1 main, 2 sub); streams of other cameras come back
        /// unchanged.
        /// </summary>
        public static string GetStreamStringForChannel(string connectionString, int channel)
        {
            if (IsHikvision(connectionString))
                return _hikVisionChannel.Replace(connectionString, m => "Streaming/Channels/" + m.Groups[1].Value + "0" + channel);
            if (IsAmcrest(connectionString))
                return _amcrestSubtype.Replace(connectionString, m => m.Value.Substring(0, m.Value.Length - 1) + (channel - 1));
            return connectionString;
        }

        /// <summary>
        /// Main stream for a sub stream and the other way round.
        /// </summary>
        public static string GetOtherCameraStream(string connectionString)
        {
            return GetStreamStringForChannel(connectionString, GetStreamIndex(connectionString) == 0 ? ChannelSub : ChannelMain);
        }

        /// <summary>
        /// Zero-based index of the stream's channel (0 main, 1 sub), which is also the index of
        /// its ONVIF media profile.
        /// </summary>
        public static int GetStreamIndex(string connectionString)
        {
            var match = _hikVisionChannel.Match(connectionString ?? string.Empty);
            if (match.Success)
                return int.Parse(match.Groups[2].Value) - 1;
            match = _amcrestSubtype.Match(connectionString ?? string.Empty);
            return match.Success ? int.Parse(match.Groups[1].Value) : 0;
        }

        /// <summary>
        /// Local players are keyed by port (5556 camera 1, 5557 camera 2), remote ones by sub stream
        /// (1 camera 1, 2 camera 2).
        /// </summary>
        public static bool IsFirstVideo(int portOrSubStream) { return portOrSubStream == 5556 || portOrSubStream == 1; }

        public static bool IsSecondVideo(int portOrSubStream) { return portOrSubStream == 5557 || portOrSubStream == 2; }

        /// <summary>
        /// The key of the same camera's other stream: 5556 and 1, 5557 and 2; other keys unchanged.
        /// </summary>
        public static int GetAlternativePortForStream(int port)
        {
            switch (port)
            {
                case 5556: return 1;
                case 1: return 5556;
                case 5557: return 2;
                case 2: return 5557;
                default: return port;
            }
        }

        /// <summary>
        /// The sub stream a remote viewer gets for a camera port; a USB camera has none and keeps its port.
        /// </summary>
        public static int GetSubStreamForCamera(int port, string protocol)
        {
            if (protocol == Usb || (port != 5556 && port != 5557))
                return port;
            return GetAlternativePortForStream(port);
        }

        public static Uri GetOnvifServicesConnectionUri(string ip, string cameraType)
        {
            return new Uri("http://" + ip + "/onvif/device_service");
        }

        public static Uri GetOnvifMediaServiceUri(string ip, string cameraType)
        {
            return new Uri("http://" + ip + (cameraType == Amcrest ? "/onvif/media_service" : "/onvif/Media"));
        }

        public static Uri GetOnvifPTZServiceUri(string ip, string cameraType)
        {
            return new Uri("http://" + ip + (cameraType == Amcrest ? "/onvif/ptz_service" : "/onvif/PTZ"));
        }

        /// <summary>
        /// OnvifDevice takes a quality step 0-5; HikVision encoders take the ONVIF quality as a
        /// percentage, so the step is scaled there (5 = 100).
        /// </summary>
        public static int CheckConvertQualityToPercentage(string cameraType, int quality)
        {
            return cameraType == HikVision ? quality * 20 : quality;
        }
    }
}
