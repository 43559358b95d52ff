using System.Windows.Controls;

namespace ralvaTra.Signum.Reader
{
	/// <summary>
	/// The reader's exam tabs, shown in the main window.
	/// </summary>
	public partial class StandaloneReaderView : UserControl
	{
		public StandaloneReaderView()
		{
			InitializeComponent();
		}
	}
}
