using System;

namespace ralvaTra.Signum.Data
{
    /// <summary>
    /// Option flags that can be combined; the first three bits are ContiunuousImpedanceSupport and
    /// lower.
    /// </summary>
    [Flags]
    public enum AmplifierOptions
    {
        None = 0,
        RejectsModeCommands = 1,
        AmplifierNotForProductionUse = 2,
        ContiunuousImpedanceSupport = 4,
        ImpedanceAndCalibrationDisabled = 8,
        // The names the Signum view models' settings use: demo amplifiers are those not for production use.
        ForDemo = AmplifierNotForProductionUse,
        ForProductionOnly = 16
    }
}
