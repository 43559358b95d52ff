/*
 * Panel item that shows the cursor time, laid out in XAML. It always starts expanded, is 50 high
 * in the panel, and opens as a 200 by 100 window when popped out.
 */
namespace ralvaTra.Signum.Controls.TraceControls.Panels
{
	/// <summary>
	/// Interaction logic for TimePanel.xaml
	/// </summary>
	public partial class TimePanel : PanelItemBase
	{
		public TimePanel()
		{
			InitializeComponent();
		}

		public override bool Expanded { get { return true; } }

		public override string Header { get { return "Cursor Time"; } }

		public override double DesiredHeightInPanel { get { return 50; } }
		public override double DesiredHeightPoppedOut { get { return 100; } }
		public override double DesiredWidthPoppedOut { get { return 200; } }
	}
}
