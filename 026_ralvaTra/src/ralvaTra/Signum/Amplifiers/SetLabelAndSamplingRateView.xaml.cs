using System.Windows;
using System.Windows.Controls;

namespace ralvaTra.Signum.Amplifier.Trackit.Controls
{
	/// <summary>
	/// Rename channel view (name and sampling rate setup).
	/// </summary>
	public partial class SetLabelAndSamplingRateView
	{
		/// <summary>
		/// Channel rename view; the OK and Cancel handlers do nothing here.
		/// </summary>
		public SetLabelAndSamplingRateView()
		{
			InitializeComponent();
		}

		protected void _OkClick(object sender, RoutedEventArgs e)
		{
		}

		protected void _CancelClick(object sender, RoutedEventArgs e)
		{
		}
	}
}
