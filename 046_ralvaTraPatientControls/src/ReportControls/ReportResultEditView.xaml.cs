/*
 * Code-behind for a report editing view that only builds its XAML.
 */
using System.Windows.Controls;

namespace ralvaTra.Patient.Controls.ReportControls
{
    public partial class ReportResultEditView :  UserControl
    {
        public ReportResultEditView()
        {
            InitializeComponent();
        }
    }
}
