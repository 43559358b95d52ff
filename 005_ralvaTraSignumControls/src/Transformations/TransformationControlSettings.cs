namespace ralvaTra.Signum.Controls.Transformations
{
    /// <summary>
    /// TransformationControlSettings enumeration, including all supported UI modes.
    /// </summary>
    public enum TransformationControlSettings
    {
        /// <summary>
        /// Member order sets the underlying values 0 to 3, so do not reorder if values are stored
        /// or compared.
        /// </summary>
        Minimal,
        Simple,
        Advanced,
        Simple2
    }
}
