/*
 * Code-behind for a single-channel view. It exposes a SelectedTraceIds array as a dependency
 * property, resets a slider to 0 on double-click, and marks left-button presses on the border
 * named PART_MainBorder as handled.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ralvaTra.Signum.Controls.TraceControls
{
	/// <summary>
	/// Interaction logic for SingleChannelControl.xaml
	/// </summary>
	public partial class SingleChannelControl
	{
		#region Fields (Static)
		/// <summary>
		/// The property is registered without metadata, so SelectedTraceIds reads null until it is
		/// set.
		/// </summary>
		private static DependencyProperty SelectedTraceIdsProperty = DependencyProperty.Register("SelectedTraceIds", typeof(Guid[]), typeof(SingleChannelControl));
		#endregion Fields (Static)

		#region Properties & DependencyProperties
		public Guid[] SelectedTraceIds
		{
			get
			{
				return (Guid[])GetValue(SelectedTraceIdsProperty);
			}
			set
			{
				SetValue(SelectedTraceIdsProperty, value);
			}
		}
		#endregion Properties & DependencyProperties

		#region Construction
		public SingleChannelControl()
		{
			InitializeComponent();
		}
		#endregion Construction

		private void _BaselineSliderMouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			// A double-click resets whichever slider raised the event to 0, and senders of other
			// types are ignored.
			if (sender is Slider) {
				(sender as Slider).Value = 0;
			}
		}

		private void _BorderMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			Border element = sender as Border;

			//Just for grid-border.
			if (element != null && element.Name == "PART_MainBorder") {
				// Only presses on PART_MainBorder are stopped; presses on any other Border still
				// reach ancestor handlers.
				e.Handled = true;
			}
		}
	}//eo SingleChannelControl
}
