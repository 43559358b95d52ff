using ralvaTra.Signum.ViewModels.Acquire;

namespace ralvaTra.Signum.Controls.Overviews
{
    /// <summary>
    /// Handler for when selection changes in PatientOverview
    /// </summary>
    public delegate void RangeSelectionChangedEventHandler(object sender, RangeSelectionChangedEventArgs e);
}
