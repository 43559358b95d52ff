/*
 * Code-behind whose constructor only loads this view's XAML through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace ralvaTra.Signum.Amplifier.Trackit.Controls
{
	public partial class WiFENVEZAAmplifierSetupView
	{
		public WiFENVEZAAmplifierSetupView()
		{
			InitializeComponent();
		}
	}
}
