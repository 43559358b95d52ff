/*
 * Code-behind for the acquisition group user control; it only loads its XAML.
 */
using System.Windows.Controls;

namespace ralvaTra.Signum.Controls.Settings.Acquisition
{
	public partial class AcquisitionGroupView : UserControl
	{
        public AcquisitionGroupView()
		{
			this.InitializeComponent();
		}
	}
}
