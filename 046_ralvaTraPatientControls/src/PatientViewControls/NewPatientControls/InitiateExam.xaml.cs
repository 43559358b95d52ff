/*
 * Code-behind for a user control that only loads its XAML-defined content, with no state or
 * handlers.
 */
using System.Windows.Controls;

namespace ralvaTra.Patient.Controls.PatientViewControls.NewPatientControls
{
    /// <summary>
    /// Interaction logic for InitiateExam.xaml
    /// </summary>
    public partial class InitiateExam : UserControl
    {
        public InitiateExam()
        {
            this.InitializeComponent();
        }
    }
}
