/*
 * Code-behind for a user control that only loads its XAML. It sets no data context and handles no
 * events itself.
 */
using System.Windows;
using System.Windows.Controls;
using ralvaTra.Patient.Extensions;
using ralvaTra.Patient.ViewModels;
using Toolbox.Utils;

namespace ralvaTra.Patient.Controls.PatientViewControls.NewPatientControls
{
    /// <summary>
    /// Interaction logic for MoveToPatientControl.xaml
    /// </summary>
    public partial class MoveToPatientControl : UserControl
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public MoveToPatientControl()
        {
            this.InitializeComponent();
        }
    }
}
