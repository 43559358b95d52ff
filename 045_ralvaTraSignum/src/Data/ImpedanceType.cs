namespace ralvaTra.Signum.Data;

/// <summary>
/// Ref is fixed at 3, not 1, so its stored value must not be renumbered.
/// </summary>
public enum ImpedanceType
{
    Regular,
    Impedance = Regular,
    Active = 1,
    Reference = 2,
    Ref = 3,
    RefImpedance = Ref,
    Rel = Ref
}

public enum ImpedanceViewType
{
    All,
    Ref,
    AllButRef,
    Relative,
    // The names the Acquire impedance view model uses: no reference switch, actives, reference.
    None,
    Active = AllButRef,
    Reference = Ref,
    // The names the Signum controls' impedance head uses: reference link (reference greyed), active electrodes (all but the reference greyed).
    REF_LINK = AllButRef,
    ACTIVEELECTRODE = Ref
}

public enum InputType
{
    NA,
    Active,
    Reference,
    // Where a montage trace's signal comes from (the Signum view models' trace editor): recorded as is, or stored
    // as a derivation.
    Recorded,
    StoredSignal,
    // The trace editor's cells (Signum controls): active label, reference label, display type; None before
    // a new trace has started.
    None = NA,
    ActiveLabelName = Active,
    ReferenceLabelName = Reference,
    DisplayType
}
