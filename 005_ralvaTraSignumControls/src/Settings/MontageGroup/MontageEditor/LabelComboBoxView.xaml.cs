/*
 * Code-behind for a montage editor label combo box; it loads its XAML and exposes a montage view
 * model property.
 */
using System.Windows;
using System.Windows.Controls;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.ViewModels;
using ralvaTra.Signum.ViewModels.Settings;
using ralvaTra.Localization;

namespace ralvaTra.Signum.Controls.Settings.MontageGroup.MontageEditor
{
	/// <summary>
	/// Interaction logic for LabelComboBoxView.xaml
	/// </summary>
	public partial class LabelComboBoxView : UserControl
	{
		/// <summary>
		/// This is a plain CLR property, not a dependency property, so it cannot be the target of a
		/// XAML binding and raises no change notification.
		/// </summary>
		public MontageViewModel ParentModel { get; set; }

		public LabelComboBoxView()
		{
		    InitializeComponent();
		}
	}
}
