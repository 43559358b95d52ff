namespace ralvaTra.Signum.Controls.TraceControls
{
    /// <summary>
    /// EventType.NumericalType values: 1 a value picked from a list, 2 a value typed in.
    /// </summary>
    public enum EventNumericalTypes
    {
        Selection = 1,
        Input = 2
    }
}
