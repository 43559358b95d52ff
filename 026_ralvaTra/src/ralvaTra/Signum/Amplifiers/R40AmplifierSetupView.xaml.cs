using System.Windows;
using System.Windows.Controls;
using Signum.View;

namespace ralvaTra.Signum.Amplifiers
{
	public partial class R40AmplifierSetupView
	{
		/// <summary>
		/// Setup view; the layout is defined in the XAML.
		/// </summary>
		public R40AmplifierSetupView()
		{
			InitializeComponent();
		}
	}
}
