using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using ralvaTra.Patient.ViewModels;
using Toolbox.Utils;
using Unity;

namespace ralvaTra.Patient.Controls
{
    /// <summary>
    /// The main screen of Patient: the login until a user is logged in, then the patient list with
    /// its visits and exams, the schedule, the import, the running tasks and the user's settings.
    /// </summary>
    public partial class PatientView : UserControl
    {
        /// <summary>
        /// Raised by the administration button; the AdminView given this view shows itself.
        /// </summary>
        public event EventHandler AdminRequested;

        public PatientView()
        {
            InitializeComponent();
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                PART_VisitList.DataContext = UnityResolver.UnityContainer.Resolve<ExtendedVisitsViewModel>();
                // VisitList and VisitProperties review the selected exam through this control.
                ServiceContainer.Current.AddService(PART_WorkflowStateControl);
            }
        }

        private void _AdminClick(object sender, RoutedEventArgs e)
        {
            AdminRequested?.Invoke(this, EventArgs.Empty);
        }
    }
}
