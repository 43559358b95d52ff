namespace ralvaTra.Signum.Data;

/// <summary>
/// Ref is fixed at 3, not 1, so its stored value must not be renumbered.
/// </summary>
public enum ImpedanceType
{
    Regular,
    Ref = 3
}

public enum ImpedanceViewType
{
    All,
    Ref,
    AllButRef
}

public enum InputType
{
    NA,
    Active,
    Reference
}
