#nullable enable
using System.Windows.Controls;

namespace ralvaTra.Acquire.Controls.Routine.TeamMonitor
{
	/// <summary>
	/// Interaction logic for ThumbnailStatusBar.xaml
	/// </summary>
	public partial class ThumbnailStatusBar : UserControl
	{
		/// <summary>
		/// Loads the markup, which defines only an empty Grid.
		/// </summary>
		public ThumbnailStatusBar()
		{
			InitializeComponent();
		}
	}
}
