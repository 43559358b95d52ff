/*
 * Code-behind for a split overview that moves the event palette between grid columns as it
 * collapses or expands, and clears keyboard focus after a time-scale selection changes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using ralvaTra.Signum.Controls.Overviews;

namespace ralvaTra.Acquire.Controls.Routine.TeamMonitor
{
	/// <summary>
	/// Interaction logic for SplitFENVEZAViewCM.xaml
	/// </summary>
	public partial class SplitFENVEZAViewCM : UserControl
	{
		public SplitFENVEZAViewCM()
		{
			InitializeComponent();
		}

		private void _OnEventPaletteCollapsed(object sender)
		{
			// Collapsed goes to column 0 and expanded to column 1; the sender must be a
			// UserControl, or the cast throws.
			Grid.SetColumn((UserControl)sender, 0);
		}

		private void _OnEventPaletteExpanded(object sender)
		{
			Grid.SetColumn((UserControl)sender, 1);
		}

		private void FixedOverviewTimeScale_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			Keyboard.ClearFocus();
		}
	}
}
