using System.Windows;
using System.Windows.Controls;
using Signum.View;

namespace ralvaTra.Signum.Amplifiers
{
	public partial class TrackitAmplifierSetupView
	{
		/// <summary>
		/// Setup view; the layout is defined in the XAML.
		/// </summary>
		public TrackitAmplifierSetupView()
		{
			InitializeComponent();
		}
	}
}
