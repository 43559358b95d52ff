/*
 * Converts between camera resolution enum members and pixel sizes, and sorts a camera setting into
 * one of four combined quality presets or Custom. CameraResolutionProperty keeps an enum and its
 * width and height in step through a single setter. Its static helpers do the enum and pixel
 * lookups, the preset matching and the pairing of stream URLs, handing the URL work to
 * CameraStreamConnections. GetCombinedQualityEnumFromCameraSetting compares a setting's bitrate,
 * quality, stream channel and height with each preset. It may call SwitchToSupportedResolution on
 * the setting, so it can return a preset and leave the setting changed.
 */
using System;
using System.Collections.Generic;
using Toolbox.Utils;

namespace ralvaTra.Signum.Data
{
    /// <summary>
    /// Immutable quality preset: a resolution, a bitrate, a quality level and a stream ending that
    /// GetCombinedQualityEnumFromCameraSetting parses as a channel number.
    /// </summary>
    public class CameraCombinedQuality
    {
        /// <summary>
        /// Arguments come vertical first, then horizontal, so the High preset passes 1080, 1920.
        /// </summary>
        public CameraCombinedQuality(int verticalRes, int horizontalRes, int bitrate, int quality, string cameraStreamEnding)
        {
            this.VerticalResolution = verticalRes;
            this.HorizontalResolution = horizontalRes;
            this.Bitrate = bitrate;
            this.Quality = quality;
            this.CameraStreamEnding = cameraStreamEnding;
        }

        public int VerticalResolution
        {
            get;
            private set;
        }

        public int HorizontalResolution
        {
            get;
            private set;
        }

        public int Bitrate
        {
            get;
            private set;
        }

        public int Quality
        {
            get;
            private set;
        }

        public string CameraStreamEnding
        {
            get;
            private set;
        }

        /// <summary>
        /// Prints the width before the height, so the High preset gives (1920x1080); bitrate,
        /// quality and stream ending are left out.
        /// </summary>
        public override string ToString()
        {
            return "(" + HorizontalResolution.ToString() + "x" + VerticalResolution.ToString() + ")";
        }
    }

    [Serializable]
    public class CameraResolutionProperty
    {
        private CameraResolutionEnum _cameraResolution;

        public CameraResolutionProperty(CameraResolutionEnum resolutionEnum)
        {
            CameraResolution = resolutionEnum;
        }

        /// <summary>
        /// This may seem confusing, but requires Vertical and Horizonal to be resoverted as there is a naming error in the camera object (as provider by us)
        /// </summary>
        /// <param name="heightIsVerticalResolution"></param>
        /// <param name="widthIsHorizontalResolution"></param>
        public CameraResolutionProperty(int heightIsVerticalResolution, int widthIsHorizontalResolution)
        {
            // The second argument is the width, so (480, 640) is passed on as 640x480 and gives
            // VGA; a pair that is not in the table gives Undefined and 0x0 dimensions.
            CameraResolution = GetEnumFromResolution(widthIsHorizontalResolution, heightIsVerticalResolution);
        }

        public int CameraHorizontResolution
        {
            get;
            private set;
        }

        public CameraResolutionEnum CameraResolution
        {
            get
            {
                return _cameraResolution;
            }
            // Every assignment recomputes both pixel dimensions from the enum, so the three values
            // cannot drift apart; assigning Undefined or an unlisted member sets both to 0.
            set
            {
                _cameraResolution = value;

                int horizontalResolution;
                int verticalResolution;

                GetResolutionFromEnum(value, out horizontalResolution, out verticalResolution);

                this.CameraHorizontResolution = horizontalResolution;
                this.CameraVerticalResolution = verticalResolution;
            }
        }

        public int CameraVerticalResolution
        {
            get;
            private set;
        }

        public static void GetResolutionFromEnum(CameraResolutionEnum cameraResolution, out int horizontResolution, out int verticalResolution)
        {
            // These zeros stay as the result for any member the switch does not list, including
            // Undefined.
            horizontResolution = 0;
            verticalResolution = 0;

            switch (cameraResolution)
            {
                case CameraResolutionEnum.QVGA:
                    horizontResolution = 320;
                    verticalResolution = 240;
                    break;
                case CameraResolutionEnum.CIF:
                    horizontResolution = 352;
                    verticalResolution = 288;
                    break;
                case CameraResolutionEnum.AmCIF:
                    horizontResolution = 352;
                    verticalResolution = 240;
                    break;
                case CameraResolutionEnum.VGA:
                    horizontResolution = 640;
                    verticalResolution = 480;
                    break;
                case CameraResolutionEnum.HikD1:
                    horizontResolution = 704;
                    verticalResolution = 576;
                    break;
                case CameraResolutionEnum.PAL:
                    horizontResolution = 768;
                    verticalResolution = 576;
                    break;
                case CameraResolutionEnum.SVGA:
                    horizontResolution = 800;
                    verticalResolution = 600;
                    break;
                case CameraResolutionEnum.XGA:
                    horizontResolution = 1024;
                    verticalResolution = 768;
                    break;
                case CameraResolutionEnum.FWVGA:
                    horizontResolution = 854;
                    verticalResolution = 480;
                    break;
                case CameraResolutionEnum.HD720:
                    horizontResolution = 1280;
                    verticalResolution = 720;
                    break;
                case CameraResolutionEnum.HD1080:
                    horizontResolution = 1920;
                    verticalResolution = 1080;
                    break;
                case CameraResolutionEnum.QXGA:
                    horizontResolution = 2048;
                    verticalResolution = 1536;
                    break;

            }

        }

        public static CameraResolutionEnum GetEnumFromResolution(CameraResolutionProperty resolution)
        {
            return GetEnumFromResolution(resolution.CameraHorizontResolution, resolution.CameraVerticalResolution);
        }

        /// <summary>
        /// Matches exact pairs only. Each of the twelve pixel pairs maps back to the member that
        /// GetResolutionFromEnum gives it, so the two methods round-trip. Any other size, or a
        /// width and height given in swapped order, yields Undefined.
        /// </summary>
        public static CameraResolutionEnum GetEnumFromResolution(int widthIsHorizontalResolution, int heightIsVerticalResolution)
        {
            if (widthIsHorizontalResolution == 320 && heightIsVerticalResolution == 240)
            {
                return CameraResolutionEnum.QVGA;
            }
            else if (widthIsHorizontalResolution == 352 && heightIsVerticalResolution == 288)
            {
                return CameraResolutionEnum.CIF;
            }
            else if (widthIsHorizontalResolution == 352 && heightIsVerticalResolution == 240)
            {
                return CameraResolutionEnum.AmCIF;
            }
            else if (widthIsHorizontalResolution == 640 && heightIsVerticalResolution == 480)
            {
                return CameraResolutionEnum.VGA;
            }
            else if (widthIsHorizontalResolution == 704 && heightIsVerticalResolution == 576)
            {
                return CameraResolutionEnum.HikD1;
            }
            else if (widthIsHorizontalResolution == 768 && heightIsVerticalResolution == 576)
            {
                return CameraResolutionEnum.PAL;
            }
            else if (widthIsHorizontalResolution == 800 && heightIsVerticalResolution == 600)
            {
                return CameraResolutionEnum.SVGA;
            }
            else if (widthIsHorizontalResolution == 1024 && heightIsVerticalResolution == 768)
            {
                return CameraResolutionEnum.XGA;
            }
            else if (widthIsHorizontalResolution == 854 && heightIsVerticalResolution == 480)
            {
                return CameraResolutionEnum.FWVGA;
            }
            else if (widthIsHorizontalResolution == 1280 && heightIsVerticalResolution == 720)
            {
                return CameraResolutionEnum.HD720;
            }
            else if (widthIsHorizontalResolution == 1920 && heightIsVerticalResolution == 1080)
            {
                return CameraResolutionEnum.HD1080;
            }
            else if (widthIsHorizontalResolution == 2048 && heightIsVerticalResolution == 1536)
            {
                return CameraResolutionEnum.QXGA;
            }
            else
            {
                return CameraResolutionEnum.Undefined;
            }
        }

        /// <summary>
        /// Preset table keyed by quality. High and Medium use stream ending 1 with bitrate 4096.
        /// Low and Lowest use ending 2 with bitrates 1024 and 512. All four use quality 3, so High
        /// and Medium differ only in resolution.
        /// </summary>
        public static Dictionary<CameraCombinedQualityEnum, CameraCombinedQuality> CameraCombinedQualityDict = new Dictionary<CameraCombinedQualityEnum, CameraCombinedQuality>()
        {
            { CameraCombinedQualityEnum.High, new CameraCombinedQuality(1080, 1920, 4096, 3, "1") },
            { CameraCombinedQualityEnum.Medium, new CameraCombinedQuality(720, 1280, 4096, 3, "1") },
            { CameraCombinedQualityEnum.Low, new CameraCombinedQuality(480, 640, 1024, 3, "2") },
            { CameraCombinedQualityEnum.Lowest, new CameraCombinedQuality(240, 320, 512, 3, "2") },
        };

        
        /// <summary>
        /// Takes the width, then the height. For example, (Medium, 1280, 720) maps to HD720 and
        /// returns true, while a size outside the table becomes Undefined and returns false.
        /// </summary>
        public static bool CompareEnumToResolution(CameraCombinedQualityEnum quality, int width, int heigtht)
        {
            return QualityMatchResolution(quality, GetEnumFromResolution(width, heigtht));
        }

        /// <summary>
        /// Low and Lowest each accept a group of resolutions. These are the same groups that
        /// SwitchToSupportedResolution moves between, so a setting switched by it still matches its
        /// quality.
        /// </summary>
        public static bool QualityMatchResolution(CameraCombinedQualityEnum quality, CameraResolutionEnum resolution)
        {
            if (quality == CameraCombinedQualityEnum.High && resolution == CameraResolutionEnum.HD1080)
            {
                return true;
            }
            else if (quality == CameraCombinedQualityEnum.Medium && resolution == CameraResolutionEnum.HD720)
            {
                return true;
            }
            else if (quality == CameraCombinedQualityEnum.Low && (resolution == CameraResolutionEnum.VGA || resolution == CameraResolutionEnum.HikD1))
            {
                return true;
            }
            else if (quality == CameraCombinedQualityEnum.Lowest && (resolution == CameraResolutionEnum.CIF || resolution == CameraResolutionEnum.AmCIF || resolution == CameraResolutionEnum.QVGA))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns Undefined for a null setting, Custom when no preset passes, and otherwise the
        /// first preset the loop accepts.
        /// </summary>
        public static CameraCombinedQualityEnum GetCombinedQualityEnumFromCameraSetting(CameraSetting cameraSetting)
        {
            if (cameraSetting == null)
            {
                return CameraCombinedQualityEnum.Undefined;
            }

            CameraCombinedQualityEnum resultQuality;

            // Each preset is tested in turn, and the first one to pass returns at once.
            foreach (CameraCombinedQualityEnum qualityEnum in CameraCombinedQualityDict.Keys)
            {
                var resolutionMatch = cameraSetting.CameraResolution.CameraVerticalResolution == CameraCombinedQualityDict[qualityEnum].VerticalResolution;

                // A usb setting whose height matches the preset returns here without any check of
                // bitrate, quality or stream; if the height does not match, it still goes through
                // the general checks below.
                if (cameraSetting.Protocol == "usb" && resolutionMatch)
                {
                    resultQuality = qualityEnum;
                    return resultQuality;
                }

                int streamEnding;
                // TryParse leaves 0 when the ending is not a number; the table's endings are 1 and
                // 2.
                Int32.TryParse(CameraCombinedQualityDict[qualityEnum].CameraStreamEnding, out streamEnding);

                // The stream string must stay the same when GetStreamStringForChannel rewrites it
                // for the preset's channel. For example, take bitrate 1024, quality 3, a stream
                // that passes the channel test for ending 2, and the 704x576 resolution. It fails
                // Low's height of 480, is switched to VGA, now has height 480, and Low is returned
                // with the setting left at VGA.
                if (cameraSetting.CameraBitrate == CameraCombinedQualityDict[qualityEnum].Bitrate &&
                    cameraSetting.CameraQuality == CameraCombinedQualityDict[qualityEnum].Quality &&
                    cameraSetting.CameraStreamString.Equals(CameraStreamConnections.GetStreamStringForChannel(cameraSetting.CameraStreamString, streamEnding)))
                {
                    //check resolution automatically
                    if (!resolutionMatch)
                    {
                        // The switch changes cameraSetting itself and is undone when the preset
                        // is then skipped, so later presets are compared against the original
                        // resolution.
                        var originalResolution = cameraSetting.CameraResolution.CameraResolution;
                        cameraSetting.CameraResolution.SwitchToSupportedResolution(cameraSetting.CameraStreamString);
                        if(!(cameraSetting.CameraResolution.CameraVerticalResolution == CameraCombinedQualityDict[qualityEnum].VerticalResolution))
                        {
                            cameraSetting.CameraResolution.CameraResolution = originalResolution;
                            continue;
                        }
                    }

                    // Reached when the resolution matched from the start or matched after the
                    // switch; in the second case the switched resolution stays on the setting.
                    resultQuality = qualityEnum;

                    return resultQuality;
                }
            }

            // Custom means no preset matched; Undefined is kept for a null setting.
            return CameraCombinedQualityEnum.Custom;
        }

        public static string OtherCameraStream(string cameraUrl)
        {

            return CameraStreamConnections.GetOtherCameraStream(cameraUrl);
        }

        /// <summary>
        /// Returns True if url1 is camera stream alternative to url2
        /// </summary>
        /// <param name="url1"></param>
        /// <param name="url2"></param>
        /// <returns></returns>
        /// <summary>
        /// The url is a camera's sub (low quality) stream.
        /// </summary>
        public static bool UrlCorrespondsToLowStream(string url)
        {
            // Both checks compare the stream index with a channel constant minus one, so the index
            // runs one below the channel numbers; a null url returns false without calling
            // GetStreamIndex.
            return url != null && CameraStreamConnections.GetStreamIndex(url) == CameraStreamConnections.ChannelSub - 1;
        }

        public static bool UrlCorrespondsToHighStream(string url)
        {
            return url != null && CameraStreamConnections.GetStreamIndex(url) == CameraStreamConnections.ChannelMain - 1;
        }

        /// <summary>
        /// Returns false for identical urls, because url1 must be exactly the other stream of url2;
        /// a null url1 throws NullReferenceException.
        /// </summary>
        public static bool DifferentStreamSameCamera(string url1, string url2)
        {
            return !url1.Equals(url2) && url1.Equals(OtherCameraStream(url2));
        }

        /// <summary>
        /// Returns True if url1 is camera stream of url2, or its alternative camera stream
        /// </summary>
        /// <param name="url1"></param>
        /// <param name="url2"></param>
        /// <returns></returns>
        public static bool SameCamera(string url1, string url2)
        {
            // Works like DifferentStreamSameCamera but also returns true when both urls are the
            // same stream.
            return url1.Equals(url2) || url1.Equals(OtherCameraStream(url2));
        }

        /// <summary>
        /// Channel 1 here and channel 2 in GetCorrespondingLowStream match the stream endings used
        /// in the preset table.
        /// </summary>
        public static string GetCorrespondingHighStream(string url)
        {
            return CameraStreamConnections.GetStreamStringForChannel(url, 1); 
        }

        public static string GetCorrespondingLowStream(string url)
        {
            return CameraStreamConnections.GetStreamStringForChannel(url, 2);
        }

        /// <summary>
        /// Some cameras support other resolutions for substreams than for mainstreams. Depending on the camera security service
        /// they will not accept and fail instead of just falling back to something supported
        /// </summary>
        public void SwitchToSupportedResolution(string cameraStream)
        {
            // VGA and the 704x576 member swap with each other. QVGA and CIF move to AmCIF for
            // streams singled out by the camera check in CameraStreamConnections, and to each
            // other otherwise. Every other resolution, AmCIF included, is left as it is, so a
            // second call does not always undo the first.
            if (this.CameraResolution == CameraResolutionEnum.VGA)
            {
                this.CameraResolution = CameraResolutionEnum.HikD1;
            }
            else if (this.CameraResolution == CameraResolutionEnum.HikD1)
            {
                this.CameraResolution = CameraResolutionEnum.VGA;
            }
            else if (this.CameraResolution == CameraResolutionEnum.QVGA)
            {
                if (CameraStreamConnections.IsAmcrest(cameraStream))
                {
                    //special treatment for amcrest camera
                    this.CameraResolution = CameraResolutionEnum.AmCIF;
                }
                else
                {
                    this.CameraResolution = CameraResolutionEnum.CIF;
                }
                
            }
            else if (this.CameraResolution == CameraResolutionEnum.CIF)
            {
                if (CameraStreamConnections.IsAmcrest(cameraStream))
                {
                    //special treatment for amcrest camera
                    this.CameraResolution = CameraResolutionEnum.AmCIF;
                }
                else
                {
                    this.CameraResolution = CameraResolutionEnum.QVGA;
                }
            }
        }

    }
}
