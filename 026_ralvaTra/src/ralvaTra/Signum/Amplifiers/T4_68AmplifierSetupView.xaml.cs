/*
 * Code-behind for this setup view; the constructor only loads the XAML markup through
 * InitializeComponent, with no further logic.
 */
using System.Windows;
using System.Windows.Controls;
using Signum.VitalSigns.CMS;
using ralvaTra.Signum.Amplifier.Trackit.ViewModels;
using Toolbox.Utils;
using ralvaTra.Signum.Data;

namespace ralvaTra.Signum.Amplifier.Trackit.Controls
{
	public partial class T4_68AmplifierSetupView 
	{
		public T4_68AmplifierSetupView()
		{
			InitializeComponent();
		}
	}

}
