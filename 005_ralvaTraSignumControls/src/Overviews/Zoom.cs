using System.Windows.Controls;

namespace ralvaTra.Signum.Controls.Overviews
{
    /// <summary>
    /// Zoom bar over the overviews (Overviews.xaml places it; its look comes from the template).
    /// </summary>
    public class Zoom : Control
    {
    }
}
