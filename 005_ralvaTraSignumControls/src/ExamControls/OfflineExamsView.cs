/*
 * Defines a shared base for exam list views, which passes a review request on to an attached
 * WorkflowStateControl. It also defines the offline exams view, which derives from that base and
 * only loads its XAML.
 */
using System.Windows;
using System.Windows.Controls;

using log4net;
using ralvaTra.Signum.Data;
using Toolbox.Utils;
using ralvaTra.Patient.ViewModels;
using ralvaTra.Patient.Controls;
using ralvaTra.Patient.Controls.PatientViewControls.PatientListControls;

namespace ralvaTra.Signum.Controls.ExamControls
{
    /// <summary>
    /// The workflow control is a dependency property, so it can be bound or set in XAML rather than
    /// found by the view.
    /// </summary>
    public class ExamsViewBase : UserControl
    {
        public static readonly DependencyProperty WorkflowStateControlProperty =
            DependencyProperty.Register("WorkflowStateControl", typeof(WorkflowStateControl), typeof(ExamsViewBase), new PropertyMetadata());

        public WorkflowStateControl WorkflowStateControl
        {
            get { return (WorkflowStateControl)GetValue(WorkflowStateControlProperty); }
            set { SetValue(WorkflowStateControlProperty, value); }
        }

        /// <summary>
        /// Does nothing while no workflow control is set, so derived views may call it at any time.
        /// </summary>
        protected void _ReviewSelectedExam()
        {
            if (WorkflowStateControl != null) WorkflowStateControl.ReviewSelectedExam();
        }
    }


    /// <summary>
    /// Интерактивное взаимодействие для OfflineExamsView.xaml
    /// </summary>
    public partial class OfflineExamsView : ExamsViewBase
    {
        public OfflineExamsView()
        {
            InitializeComponent();
        }
    }
}
