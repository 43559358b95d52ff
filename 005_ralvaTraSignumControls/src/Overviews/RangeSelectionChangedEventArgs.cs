
namespace ralvaTra.Signum.Controls.Overviews
{
    /// <summary>
    /// Handler for when selection changes in PatientOverview
    /// </summary>
    public delegate void RangeSelectionChangedEventHandler(object sender, RangeSelectionChangedEventArgs e);
}

namespace ralvaTra.Signum.Controls.Overviews
{
    public class RangeSelectionChangedEventArgs : System.EventArgs
    {
    }
}
