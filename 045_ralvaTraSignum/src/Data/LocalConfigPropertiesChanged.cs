using Label = ralvaTra.Signum.Data.Label;

namespace ralvaTra.Signum.Data
{
    /// <summary>
    /// Bit flags of changed local config properties.
    /// </summary>
    public enum LocalConfigPropertiesChanged
    {
        None,
        Calibration = 1 << 0,
        // The name 034's calibration view uses.
        CALIBRATIONPARAMETERS = Calibration
    }
}
