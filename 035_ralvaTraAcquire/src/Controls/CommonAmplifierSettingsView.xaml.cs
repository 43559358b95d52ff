/*
 * Code-behind for a XAML view; its constructor only loads the markup.
 */
namespace ralvaTra.Acquire.Controls
{
	public partial class CommonAmplifierSettingsView
	{
		public CommonAmplifierSettingsView()
		{
			// Named XAML elements stay null until this call builds them.
			InitializeComponent();
		}
	}
}
