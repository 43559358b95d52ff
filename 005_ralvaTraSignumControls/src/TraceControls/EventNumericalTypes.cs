namespace ralvaTra.Signum.Controls.TraceControls
{
    /// <summary>
    /// The numeric EventType.NumericalType ids (NumericalType: 1 Integer, 2 Decimal); a new marker
    /// of such a type starts at the type's default value.
    /// </summary>
    public enum EventNumericalTypes
    {
        Selection = 1,
        Input = 2
    }
}
