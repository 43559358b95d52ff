namespace ralvaTra.Signum.Data;

/// <summary>
/// The values start at 1, so a default of 0 matches no named state.
/// </summary>
public enum ModulesState : byte
{
    FenvezaModulesNotConnected = 1,
    FenvezaModulesConnecting = 2,
    FenvezaModulesConnected = 3
}

public enum ModulesConfigError : byte
{
    NoError,
    FailedToConfigure,
    ModuleSequence,
    ModuleType,
    ModuleCount
}
