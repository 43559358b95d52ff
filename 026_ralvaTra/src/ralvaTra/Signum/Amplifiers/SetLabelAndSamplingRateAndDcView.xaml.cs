using System.Windows;
using System.Windows.Controls;

namespace ralvaTra.Signum.Amplifier.Trackit.Controls
{
	/// <summary>
	/// Rename channel view (name, sampling rate and DC setup).
	/// </summary>
	public partial class SetLabelAndSamplingRateAndDcView
	{
		/// <summary>
		/// Channel rename view with DC; the OK and Cancel handlers do nothing here.
		/// </summary>
		public SetLabelAndSamplingRateAndDcView()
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
