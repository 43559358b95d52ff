namespace ralvaTra.Patient.Extensions
{
    /// <summary>
    /// Numbering starts at 1, so a default zero value matches no application.
    /// </summary>
    public enum AccessApplicationTypes
    {
        Record = 1,
        Review = 2,
        Import = 3,
    }
}
