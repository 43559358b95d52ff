namespace ralvaTra.Signum.Controls.Settings.MontageGroup
{
    /// <summary>
    /// Specifying the mode in which to operate. The selected types
    /// is what dictates on which parts of the label that the buttons
    /// and selection boxes appear.
    /// None: No selection boxes
    /// Unipolar: The label part with the selection box chosen is the one that will show channel data
    /// Reference: One part of the label will get a combobox instead of a selectionbox, choosing that part will be referenced by all other parts of the label
    /// </summary>
    public enum LabelButtonMode
    {
        /// <summary>
        /// Bipolar has no entry in the summary above; the other three members are described there.
        /// </summary>
        None,
        Unipolar,
        Bipolar,
        Reference
    }
}
