using ralvaTra.Patient.ViewModels.Admin;
using System.Windows;
using System.Windows.Controls;

namespace ralvaTra.Patient.Controls.AdminViewControls;

/// <summary>
/// Interaction logic for ReportView.xaml
/// </summary>
public partial class ReportView : UserControl
{
    public ReportView()
    {
        this.InitializeComponent();
    }
    private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // SelectionChanged bubbles up from nested selectors such as combo boxes or list boxes, so
        // only the tab control's own change is handled.
        if (!(e.OriginalSource is TabControl))
            return;
        var tc = sender as TabControl;
        if (tc.SelectedIndex < 2) // Only for native or webreports. Not for bin report.
        {
            if (tc.DataContext is ReportViewModel vm)
                vm.ReportTypeCommonViewModel.IsNativeReportType = tc.SelectedIndex != 0;
        }
    }
}
