/*
 * WPF user control code-behind; construction just loads the paired XAML markup into this instance.
 */
using System.Windows;
using System.Windows.Controls;

namespace ralvaTra.Patient.Controls.AdminViewControls.DefinitionsControls.ExamSpaceControls
{
    /// <summary>
    /// Interaction logic for ExamSpaceProperties.xaml
    /// </summary>
    public partial class ExamSpaceProperties : UserControl
    {
        public ExamSpaceProperties()
        {
            // Also connects named markup elements to this instance's fields.
            InitializeComponent();
        }
    }
}
