/*
 * A dialog window with a caption, a message and four buttons, each given a style looked up by
 * resource key and a command. The button numbered by cancelButton becomes the Cancel button and
 * answers Escape; any value outside 1 to 4 leaves none. Clicking the Cancel button closes the
 * window with DialogResult false, and any other button closes it with true.
 */
using System.Windows;
using System.Windows.Controls;

namespace ralvaTra.Signum.Controls.CommonControls
{
	/// <summary>
	/// Interaction logic for FourButtonMessageBox.xaml
	/// </summary>
	public partial class FourButtonMessageBox : Window
	{
		int _defaultCancel;

		public FourButtonMessageBox
			(
			string caption,
			string text,
			string button1style,
			System.Windows.Input.ICommand button1command,

			string button2style,
			System.Windows.Input.ICommand button2command,

			string button3style,
			System.Windows.Input.ICommand button3command,

			string button4style,
			System.Windows.Input.ICommand button4command,

			int cancelButton,

			bool button1enabled = true,
			bool button2enabled = true,
			bool button3enabled = true,
			bool button4enabled = true
			)
			{
				InitializeComponent();
				Title = caption;
				PART_Text.Text = text;
				// FindResource throws when a style key is not found, so all four keys must
				// resolve.
				PART_Button1_Content.Style = (Style)FindResource(button1style);
				PART_Button2_Content.Style = (Style)FindResource(button2style);
				PART_Button3_Content.Style = (Style)FindResource(button3style);
				PART_Button4_Content.Style = (Style)FindResource(button4style);
				PART_Button1.Command = button1command;
				PART_Button2.Command = button2command;
				PART_Button3.Command = button3command;
				PART_Button4.Command = button4command;
				_defaultCancel = cancelButton;
				switch (cancelButton)
				{
					case 1:
						PART_Button1.IsCancel = true;
						break;
					case 2:
						PART_Button2.IsCancel = true;
						break;
					case 3:
						PART_Button3.IsCancel = true;
						break;
					case 4:
						PART_Button4.IsCancel = true;
						break;
				}
				// All four commands must be non-null, since CanExecute is called on each directly.
				// A false flag disables its button whatever the command reports.
				PART_Button1.IsEnabled = button1enabled && button1command.CanExecute(null);
				PART_Button2.IsEnabled = button2enabled && button2command.CanExecute(null);
				PART_Button3.IsEnabled = button3enabled && button3command.CanExecute(null);
				PART_Button4.IsEnabled = button4enabled && button4command.CanExecute(null);
				PART_Button1.Tag = button1command;
				PART_Button2.Tag = button2command;
				PART_Button3.Tag = button3command;
				PART_Button4.Tag = button4command;
				PART_Button1.Click += _ButtonClicked;
				PART_Button2.Click += _ButtonClicked;
				PART_Button3.Click += _ButtonClicked;
				PART_Button4.Click += _ButtonClicked;
			}

		/// <summary>
		/// Handler for the Click routed event on the buttons.
		/// </summary>
		/// <param name="sender">The sender of the event.</param>
		/// <param name="e">The Click RoutedEventArgs.</param>
		void _ButtonClicked(object sender, RoutedEventArgs e)
		{
			// Only the result and the closing are handled here; the command itself is attached
			// through each button's Command property. The window must be shown with ShowDialog,
			// because setting DialogResult otherwise throws.
			if ((sender as Button).IsCancel)
			{
				DialogResult = false;
			}
			else
			{
				DialogResult = true;
			}
			Close();
		}
	}
}
