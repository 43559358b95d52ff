/*
 * Code-behind for the report window that only builds its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace ralvaTra.Patient.Controls.ReportControls
{
    public partial class ReportWindow : Window
    {
        public ReportWindow()
        {
            InitializeComponent();
        }
    }
}
