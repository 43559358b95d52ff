/*
 * Shared enumerations for timeline placement, display units, amplifier kind and camera quality and
 * status; the camera enums carry Description attributes with display text.
 */
using System.ComponentModel;

namespace Toolbox.Utils
{
    public enum TimelinePositions
    {
        Top,
        Bottom,
        // 005's overview converters: no time line shown, shown in the overview.
        None,
        Overview
    }

    public enum SensitivityUnits : uint
    {
        uVcm,
        uVmm
    }

    public enum PaperspeedUnits : uint
    {
        mmsec,
        cmsec
    }

    public enum StratusAmplifierType
    {
        None,
        M48AndM10,
        StratusAmplifierType_Amp24Device
    }

    /// <summary>
    /// Values are distinct powers of two starting at 2, so no member is 0 and
    /// default(CameraQualityEnum) is not a named value.
    /// </summary>
    public enum CameraQualityEnum
    {
        [Description("High")]
        High = 2,
        [Description("Medium")]
        Medium = 4,
        [Description("Low")]
        Low = 8,
        [Description("Lowest")]
        Lowest = 16,
        [Description("Custom")]
        Custom = 32,
    }

    /// <summary>
    /// NotActive is 0, so an unset status reads as not active.
    /// </summary>
    public enum CameraStatusEnum
    {
        [Description("Not Active")]
        NotActive = 0,
        [Description("Active Camera 1")]
        ActiveAsCamera1 = 1,
        [Description("Active Camera 2")]
        ActiveAsCamera2 = 2,
    }

}
