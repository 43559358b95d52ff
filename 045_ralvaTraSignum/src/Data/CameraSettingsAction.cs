/*
 * Actions exchanged for camera settings: Get requests, Got answers, Set writes, plus database
 * write and enforce steps. The last members alias four of these under the view model's names.
 */
using System.Xml.Serialization;
using ralvaTra.Signum.Data.Packets;

namespace ralvaTra.Signum.Data
{
    public enum CameraSettingsAction
    {
        /// <summary>
        /// NoAction is zero, so an action left at its default value means nothing to do.
        /// </summary>
        NoAction,
        GetSettings,
        GotSettings,
        WriteSettingsToDatabase,
        GetResolution,
        GotResolution,
        SetResolution,
        GetAvailableResolutions,
        GotAvailableResolutions,
        GetAvailableBitrates,
        GotAvailableBitrates,
        GetBitrate,
        GotBitrate,
        SetBitrate,
        GetQuality,
        GotQuality,
        SetQuality,
        EnforceDatabaseSettingsToCamera,
        GetOSDs,
        GotOSDs,
        SetOSDCameraName,
        // The names the Acquire camera settings view model uses.
        RefreshCameraSettings = GetSettings, RequestBitrates = GetAvailableBitrates,
        RequestResolutionOptions = GetAvailableResolutions, WriteSettings = WriteSettingsToDatabase
    }
}
