namespace ralvaTra.Signum.Data
{
    /// <summary>
    /// Run modes of the amplifier; None means no mode has been set.
    /// </summary>
    public enum AmplifierModes
    {
        None,
        Stop,
        FENVEZAData,
        Impedance,
        // Modes some amplifiers have besides the four above.
        Ambulatory, Calibration, SubjectGrounded, SWTimeStamp, Sleep, Localization, NOTCONNECTED, INITIALIZING,
        // The names the amplifier drivers and views use for the four above.
        NoModeSelected = None, Idle = Stop, NotAquiring = Stop,
        FenvezaData = FENVEZAData, FENVEZA = FENVEZAData, FENVEZAMode = FENVEZAData, Signal = FENVEZAData, Run = FENVEZAData, Normal = FENVEZAData, PatientRecording = FENVEZAData,
        IMPEDANCE = Impedance, ImpedanceCheck = Impedance, ImpedanceCheckMode = Impedance,
        CalibrationMode = Calibration
    }
}
