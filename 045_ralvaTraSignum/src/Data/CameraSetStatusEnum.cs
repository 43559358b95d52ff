using System.ComponentModel;

namespace ralvaTra.Signum.Data
{
    /// <summary>
    /// The negative factory default values are hidden from browsing; 1 and 2 say which camera slot
    /// is active.
    /// </summary>
    public enum CameraSetStatusEnum
    {

        [Browsable(false)]
        FactoryDefault2 = -2,
        [Browsable(false)]
        FactoryDefault1 = -1,
        [Description("Not Active")]
        NotActive = 0,
        [Description("Active Camera 1")]
        ActiveAsCamera1 = 1,
        [Description("Active Camera 2")]
        ActiveAsCamera2 = 2,
        // The names the Acquire video view models use for the values above.
        // (Same descriptions, since a value's name may come back as any of its aliases.)
        [Description("Not Active")] None = NotActive,
        [Description("Not Active")] em_CameraSetStatus_Default = NotActive,
        [Description("Active Camera 1")] FirstStream = ActiveAsCamera1,
        [Description("Active Camera 2")] SecondStream = ActiveAsCamera2,
        [Description("Active Camera 1")] FirstCameraAll = ActiveAsCamera1,
        [Description("Active Camera 2")] SecondCameraAll = ActiveAsCamera2
    }
}
