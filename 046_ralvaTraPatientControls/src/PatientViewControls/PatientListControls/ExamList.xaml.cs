using ralvaTra.Patient.ViewModels;
using System;
using System.Windows.Controls;

namespace ralvaTra.Patient.Controls.PatientViewControls.PatientListControls
{
    public partial class ExamList : UserControl
    {
        public event Action ReviewSelectedExam;

        public ExamList()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A ReviewSelectedExam handler must be attached before this runs.
        /// </summary>
        private void _ReviewSelectedExam()
        {
            ReviewSelectedExam.Invoke();
        }
    }
}
