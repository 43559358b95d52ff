/*
 * Code-behind for a visit properties panel that exposes a WorkflowStateControl dependency property
 * and can ask the application's registered WorkflowStateControl to review the selected exam.
 */
using ralvaTra.Patient.Data;
using ralvaTra.Patient.Extensions;
using Toolbox.Utils;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using ralvaTra.Patient.CommonUI;

namespace ralvaTra.Patient.Controls.PatientViewControls.PatientListControls
{
    /// <summary>
    /// Interaction logic for VisitProperties.xaml
    /// </summary>
    public partial class VisitProperties : UserControl
    {

        /// <summary>
        /// Registered without default metadata, so it reads null until a value is set.
        /// </summary>
        public static readonly DependencyProperty WorkflowStateControlProperty =
           DependencyProperty.Register("WorkflowStateControl", typeof(WorkflowStateControl), typeof(VisitProperties));

        public WorkflowStateControl WorkflowStateControl
        {
            get { return (WorkflowStateControl)GetValue(WorkflowStateControlProperty); }
            set { SetValue(WorkflowStateControlProperty, value); }
        }

        public VisitProperties()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Resolves the control from ServiceContainer.Current rather than from the
        /// WorkflowStateControl property; when no such service is registered, the pattern match
        /// fails and nothing happens.
        /// </summary>
        private void _ReviewSelectedExam()
        {
            if (ServiceContainer.Current.GetService<WorkflowStateControl>() is WorkflowStateControl myPatientDashboardControl)
            {
                myPatientDashboardControl.ReviewSelectedExam();
            }
                
        }
   }
}
