/*
 * A window that exports classifications for a single trace, using the shared
 * ClassificationExportViewModel as its DataContext. The constructor closes the window on export
 * success or failure, shows it, and then asks the model to read the given time span. Mouse
 * handlers act only on the strip at the top of the window that is as tall as PART_Marker. Dragging
 * with the left button previews the marker, and releasing the button turns the x position into a
 * new SelectedStartTime.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

using ralvaTra.Signum.Data;
using ralvaTra.Signum.Controls.Overviews;
using ralvaTra.Signum.ViewModels;

namespace ralvaTra.Signum.Controls.TraceControls.Measurements
{
	/// <summary>
	/// Interaction logic for ClassifactionExportWindow.xaml
	/// </summary>
	public partial class ClassifactionExportWindow : Window
	{
		#region Construction

		public ClassifactionExportWindow(
			SignumStateManager	state,
			MontageTrace		selectedTrace,
			DateTime		selectedStartTime,
			TimeSpan		selectedDuration)
		{
			this.InitializeComponent();

			var
			model = state.ViewModels.ClassificationExportViewModel;
			// The model comes from the state manager and can outlive this window, so the Closed
			// handler below removes both subscriptions; otherwise a later export would call Close
			// on an already closed window.
			model.ExportSucceeded += this.Close;
			model.ExportFailed += this.Close;
			this.Closed += (sender, e) =>
			{
				model.ExportSucceeded -= this.Close;
				model.ExportFailed -= this.Close;
			};
			this.DataContext = model;

			this.Show();

			// The montage is built with a null Guid collection and holds only the selected trace.
			var
			montage = new Montage((IEnumerable<Guid>)null);
			montage.Traces.Add(selectedTrace);
			model.Read(selectedStartTime, selectedDuration, montage);
		}

		#endregion

		#region Events

		#region PreviewMouseLeave
		void
		_MouseLeave
		(
			object		sender,
			MouseEventArgs	e
		)
		{
			// The test uses window coordinates, while the marker calls below use coordinates
			// relative to PART_Marker.
			if(! this._OnMarkerArea(e.GetPosition(this)) )
			{
				e.Handled = false;
				base.OnMouseLeave(e);
				return;
			}

			if( e.LeftButton == MouseButtonState.Pressed )
			{
				// When the pointer leaves with the button held, the preview gets -1 instead of an
				// x coordinate.
				this.PART_Marker.PreviewMarker(-1);
				e.Handled = true;
			}

			base.OnMouseLeave(e);
		}
		#endregion

		#region PreviewMouseMove
		void
		_PreviewMouseMove
		(
			object		sender,
			MouseEventArgs	e
		)
		{
			if(! this._OnMarkerArea(e.GetPosition(this)) )
			{
				e.Handled = false;
				base.OnMouseLeave(e);
				return;
			}

			if( e.LeftButton == MouseButtonState.Pressed )
			{
				this.PART_Marker.PreviewMarker(
						e.GetPosition(this.PART_Marker).X);

				e.Handled = true;
			}

			base.OnPreviewMouseMove(e);
		}
		#endregion

		#region PreviewMouseLeftButtonUp
		void
		_PreviewMouseLeftButtonUp
		(
			object			sender,
			MouseButtonEventArgs	e
		)
		{
			if(! this._OnMarkerArea(e.GetPosition(this)) )
			{
				e.Handled = false;
				base.OnMouseLeave(e);
				return;
			}

			var xpos = e.GetPosition(this.PART_Marker).X;
			this.PART_Marker.PreviewMarker(xpos);

			// The marker maps the same x it previewed to a time, and the model takes that time as
			// the new start.
			var time = this.PART_Marker.GetPosition(xpos);
			this._Model.SelectedStartTime = time;

			base.OnPreviewMouseLeftButtonUp(e);
		}
		#endregion

		#endregion

		#region Privates

		/// <summary>
		/// Returns null if DataContext is set to anything other than the model assigned in the
		/// constructor.
		/// </summary>
		ClassificationExportViewModel _Model
		{
			get{
				return this.DataContext
					as ClassificationExportViewModel;
			}
		}


		bool _OnMarkerArea
		(
			Point			p
		)
		{
			// Example: with a marker 40 high, y=30 counts as the marker area and y=50 does not.
			return p.Y < this.PART_Marker.ActualHeight;
		}

		#endregion
	}
}
