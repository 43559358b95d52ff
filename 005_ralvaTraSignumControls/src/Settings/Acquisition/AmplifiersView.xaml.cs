/*
 * Code-behind for the amplifiers settings user control; the constructor just loads its XAML.
 */
using System.Windows;
using System.Windows.Controls;
using ralvaTra.Signum.ViewModels.Settings;

namespace ralvaTra.Signum.Controls.Settings.Acquisition
{
	/// <summary>
	/// Interaction logic for AmplifiersView.xaml
	/// </summary>
	public partial class AmplifiersView : UserControl
	{
		public AmplifiersView()
		{
			this.InitializeComponent();
		}
	}
}
