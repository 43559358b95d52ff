/*
 * Holds a set of common strings and the selected one as dependency properties, so the XAML view
 * can list CommonStrings and bind the choice to SelectedString.
 */
using System.Windows;
using System.Windows.Controls;

namespace ralvaTra.Signum.Controls.CommonControls
{
	/// <summary>
	/// Interaction logic for StringArrayView.xaml
	/// </summary>
	public partial class StringArrayView : UserControl
	{
		public StringArrayView()
		{
			InitializeComponent();
		}

		protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			base.OnPropertyChanged(e);
		}

		public static readonly DependencyProperty SelectedStringProperty =
			DependencyProperty.Register("SelectedString", typeof(string), typeof(StringArrayView));
		public string SelectedString
			{
				get { return (string)GetValue(SelectedStringProperty); }
				set { SetValue(SelectedStringProperty, value); }
			}

		public static readonly DependencyProperty CommonStringsProperty =
			DependencyProperty.Register("CommonStrings", typeof(string[]), typeof(StringArrayView));
		public string[] CommonStrings
			{
				get { return (string[])GetValue(CommonStringsProperty); }
				set { SetValue(CommonStringsProperty, value); }
			}

		/// <summary>
		/// Replaces the whole array, which is what notifies bindings; changing elements of the
		/// current array in place raises no property change.
		/// </summary>
		public void LoadStrings(string[] strings)
			{
				CommonStrings = strings;
			}
	}
}
