/*
 * A user control whose code only loads its XAML components.
 */
using System.Windows.Controls;

namespace ralvaTra.Patient.Controls.PatientViewControls.PatientListControls
{

    public partial class EditExamImportVideo : UserControl
    {
        public EditExamImportVideo()
        {
            InitializeComponent();
        }
    }
}
