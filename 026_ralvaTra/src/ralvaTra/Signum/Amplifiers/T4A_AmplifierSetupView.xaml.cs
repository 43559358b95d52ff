/*
 * The constructor builds this setup view from its XAML through InitializeComponent.
 */
namespace ralvaTra.Signum.Amplifier.Trackit.Controls
{
	public partial class T4A_AmplifierSetupView
	{
		public T4A_AmplifierSetupView()
		{
			InitializeComponent();
		}
	}
}
