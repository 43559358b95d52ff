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
        ActiveAsCamera2 = 2
    }
}
