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
        // The name the Signum view models' calibration view uses.
        CALIBRATIONPARAMETERS = Calibration
    }
}
