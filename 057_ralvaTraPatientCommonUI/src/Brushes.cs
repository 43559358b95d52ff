/*
 * Provides the resource keys under which XAML and code look up the shared brushes of the patient
 * UI, such as tab, data grid, button, label and background brushes. Each static property builds a
 * new ComponentResourceKey from the Brushes type and a fixed resource id. WPF compares these keys
 * by type and id, so a lookup finds whatever resource dictionary entry was declared with the same
 * pair. Nothing here defines the brushes themselves, only the keys they are stored under.
 */
using System.Windows;
using System.Windows.Media;

namespace ralvaTra.Patient.CommonUI
{
	public class Brushes 
	{
		/// <summary>
		/// A new key instance is returned on every read, which still matches because keys with
		/// equal type and id compare equal. Changing an id string breaks every dictionary entry and
		/// lookup that still uses the old id.
		/// </summary>
		public static ComponentResourceKey TabControlBackgroundBrushKey => new ComponentResourceKey(typeof(Brushes), "TabControlBackgroundBrush");
		public static ComponentResourceKey DatabaseLabelBrushKey => new ComponentResourceKey(typeof(Brushes), "DatabaseLabelBrush");
		public static ComponentResourceKey HeadingLabelBrushKey => new ComponentResourceKey(typeof(Brushes), "HeadingLabelBrush");
		public static ComponentResourceKey ForegroundBrushKey => new ComponentResourceKey(typeof(Brushes), "ForegroundBrush");

        public static ComponentResourceKey MainTemplateColorBrushKey => new ComponentResourceKey(typeof(Brushes), "MainTemplateColorBrush");
		public static ComponentResourceKey SelectedElectrodeBrushKey => new ComponentResourceKey(typeof(Brushes), "SelectedElectrodeBrush");
		public static ComponentResourceKey MainTabItemHoverBrushKey => new ComponentResourceKey(typeof(Brushes), "MainTabItemHoverBrush");
        public static ComponentResourceKey MainTabItemHoverBrush2Key => new ComponentResourceKey(typeof(Brushes), "MainTabItemHoverBrush2");
        public static ComponentResourceKey MainTabItemBrushKey => new ComponentResourceKey(typeof(Brushes), "MainTabItemBrush");
		public static ComponentResourceKey ButtonBrushKey => new ComponentResourceKey(typeof(Brushes), "ButtonBrush");
		public static ComponentResourceKey ButtonReportBrushKey	=> new ComponentResourceKey(typeof(Brushes), "ButtonReportBrush");
		public static ComponentResourceKey DataGridColumnHeaderBrushKey => new ComponentResourceKey(typeof(Brushes), "DataGridColumnHeaderBrush");
		public static ComponentResourceKey DataGridBorderBrushKey => new ComponentResourceKey(typeof(Brushes), "DataGridBorderBrush");
		public static ComponentResourceKey HighlightItemBrushKey => new ComponentResourceKey(typeof(Brushes), "HighlightItemBrush");
		/// <summary>
		/// Whatever the id suggests, the key does not fix the kind of resource stored under it.
		/// Callers get whatever type the matching dictionary entry holds and must cast accordingly.
		/// </summary>
		public static ComponentResourceKey DataGridRow1Style1Key => new ComponentResourceKey(typeof(Brushes), "DataGridRow1Style1");
		public static ComponentResourceKey DataGridForegroundStyle1Key => new ComponentResourceKey(typeof(Brushes), "DataGridForegroundStyle1");
		public static ComponentResourceKey DataGridRow2Style1Key => new ComponentResourceKey(typeof(Brushes), "DataGridRow2Style1");
		public static ComponentResourceKey HighlightFirstDataGridItemBrushKey => new ComponentResourceKey(typeof(Brushes), "HighlightFirstDataGridItemBrush");
		public static ComponentResourceKey DefaultDataGrid2ItemBrushKey => new ComponentResourceKey(typeof(Brushes), "DefaultDataGrid2ItemBrush");
		public static ComponentResourceKey HighlightDataGrid2ItemBrushKey => new ComponentResourceKey(typeof(Brushes), "HighlightDataGrid2ItemBrush");
		public static ComponentResourceKey TabControlBorder2BrushKey => new ComponentResourceKey(typeof(Brushes), "TabControlBorder2Brush");
		public static ComponentResourceKey Background2BrushKey => new ComponentResourceKey(typeof(Brushes), "Background2Brush");
		public static ComponentResourceKey PanelLabelBackgroundBrushKey => new ComponentResourceKey(typeof(Brushes), "PanelLabelBackgroundBrush");
		public static ComponentResourceKey ReportBackground2BrushKey => new ComponentResourceKey(typeof(Brushes), "ReportBackground2Brush");
		public static ComponentResourceKey SelectedTabItem2ForegroundBrushKey => new ComponentResourceKey(typeof(Brushes), "SelectedTabItem2ForegroundBrush");
		public static ComponentResourceKey TabItem2ForegroundBrushKey => new ComponentResourceKey(typeof(Brushes), "TabItem2ForegroundBrush");
		public static ComponentResourceKey InnerBackgroundBrushKey => new ComponentResourceKey(typeof(Brushes), "InnerBackgroundBrush");
		public static ComponentResourceKey MainBackgroundBrushKey => new ComponentResourceKey(typeof(Brushes), "MainBackgroundBrush");
		/// <summary>
		/// Every key in this class shares the Brushes type, so the ids must stay unique within the
		/// class.
		/// </summary>
		public static ComponentResourceKey TabItemHoverBrushStartKey => new ComponentResourceKey(typeof(Brushes), "TabItemHoverBrushStart");
	}
}
