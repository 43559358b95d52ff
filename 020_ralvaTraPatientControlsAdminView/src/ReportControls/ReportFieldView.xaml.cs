/*
 * Code-behind for the report field view; the constructor only loads its XAML-defined layout and
 * adds no behavior.
 */
using System.Windows.Controls;

namespace ralvaTra.Patient.Controls.AdminViewControls.ReportControls
{
    /// <summary>
    /// Interaction logic for ReportFieldView.xaml
    /// </summary>
    public partial class ReportFieldView : UserControl
    {
        public ReportFieldView()
        {
            InitializeComponent();
        }
    }
}
