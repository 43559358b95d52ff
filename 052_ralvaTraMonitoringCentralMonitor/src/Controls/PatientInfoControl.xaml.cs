/*
 * Code-behind for the patient info user control; its constructor only loads the XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace ralvaTra.Monitoring.CentralMonitor.Controls
    {
    /// <summary>
    /// Interaction logic for PatientInfoControl.xaml
    /// </summary>
    public partial class PatientInfoControl : UserControl
        {
        public PatientInfoControl()
            {
            InitializeComponent();
            }
        }
    }
