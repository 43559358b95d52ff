/*
 * Code-behind of the Team Monitor main window; InitializeComponent loads its XAML.
 */
namespace ralvaTra.Monitoring.TeamMonitor
{
	public partial class MainWindow
	{
		public MainWindow()
		{
			InitializeComponent();
		}
	}
}
