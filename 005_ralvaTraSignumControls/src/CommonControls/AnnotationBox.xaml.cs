/*
 * Shows an event marker's annotation in an editable text box placed directly in a dialog Window.
 * Save copies the text back onto the marker and closes the window with DialogResult true. Cancel
 * closes it with false and leaves the marker as the constructor set it.
 */
using ralvaTra.Signum.Data;
using System.Windows;
using System.Windows.Controls;

namespace ralvaTra.Signum.Controls.CommonControls
{
	/// <summary>
	/// Interaction logic for AnnotationBox.xaml
	/// </summary>
	public partial class AnnotationBox : UserControl
	{
		EventMarker _eventMarker;

		public AnnotationBox(EventMarker eventMarker, bool canModify)
		{
			InitializeComponent();
			_eventMarker = eventMarker;
			PART_Annotation.Text = _eventMarker.Annotation;
			// The text box keeps the old text, but the marker itself is emptied, so cancelling
			// leaves such a marker with an empty annotation.
			if (_eventMarker.IsNotAddedToFenveza)
			{
				_eventMarker.Annotation = string.Empty;
			}
			PART_Annotation.Focus();
			PART_Annotation.CaretIndex = PART_Annotation.Text.Length;

			// Set the annotation to read-only if the reader is not current account holder.
			if (canModify == false)
			{
				PART_AnnotationSaveButton.Visibility = Visibility.Collapsed;
				PART_Annotation.IsReadOnly = true;
			}
		}

		private void _SaveButtonClick(object sender, RoutedEventArgs e)
			{
				_eventMarker.Annotation = PART_Annotation.Text;
				(this.Parent as Window).DialogResult = true;
				(this.Parent as Window).Close();
			}

		private void _CancelButtonClick(object sender, RoutedEventArgs e)
			{
				(this.Parent as Window).DialogResult = false;
				(this.Parent as Window).Close();
			}

		public string Annotation
			{
				get { return PART_Annotation.Text; }
			}
		}
	}
