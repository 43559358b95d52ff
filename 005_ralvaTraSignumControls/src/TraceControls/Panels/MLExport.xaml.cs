/*
 * Panel item for ML export whose UI lives entirely in its XAML. It reports the header "ML Export",
 * an in-panel height of 100 and slot 3 in the panel order, and it starts collapsed because
 * Expanded returns false.
 */
using ralvaTra.Signum.Controls.Video;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.ViewModels;
using System.Windows;
using System.Windows.Controls;
using Toolbox.PellaNix;
using Toolbox.Utils;
using Toolbox.VideoControl;

namespace ralvaTra.Signum.Controls.TraceControls.Panels
{
	/// <summary>
	/// Interaction logic for MLExport.xaml
	/// </summary>
	public partial class MLExport : PanelItemBase
	{
		public override string Header => "ML Export";

		public override double DesiredHeightInPanel { get { return 100; } }

		public override int DesiredIndexInPanel { get { return 3; } }

		public override bool Expanded { get { return false; } }

		public MLExport()
		{
			InitializeComponent();
		}
	}
}
