namespace ralvaTra.Signum.ViewModels.Settings
{
    /// <summary>
    /// How AddFENVEZAReferenceViewModel builds a new reference.
    /// </summary>
    public enum ReferenceGenerationType
    {
        New,
        Average,
        Laplace,
        Duplicate
    }
}
