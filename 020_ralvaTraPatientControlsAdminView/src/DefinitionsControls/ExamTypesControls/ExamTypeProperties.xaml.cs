/*
 * Code-behind for a WPF user control nested under the exam type views, defined wholly by its XAML.
 */
using System.Windows.Controls;

namespace ralvaTra.Patient.Controls.AdminViewControls.DefinitionsControls.ExamTypesControls
{
    /// <summary>
    /// Interaction logic for ExamTypeProperties.xaml
    /// </summary>
    public partial class ExamTypeProperties : UserControl
    {
        public ExamTypeProperties()
        {
            // InitializeComponent loads the XAML; the control sets no DataContext of its own here.
            InitializeComponent();
        }
    }
}
