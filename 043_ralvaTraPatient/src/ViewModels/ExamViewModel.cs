using System;
using ralvaTra.Patient.Data;

namespace ralvaTra.Patient.ViewModels
{
    /// <summary>
    /// Base of the exam view models (edit, new, import): the exam being shown.
    /// </summary>
    public class ExamViewModel : PatientViewModelBase
    {
        protected Exam _exam;

        public ExamViewModel(IPatientData source, PatientStateManager state) : base(source, state)
        {
        }

        public virtual Exam Exam
        {
            get { return _exam; }
            set { _exam = value; _SendPropertyChanged("Exam"); }
        }

        /// <summary>
        /// The id of a saved exam is fixed.
        /// </summary>
        public virtual bool IsExamIdReadOnly => _exam == null || _exam.EntityKey != null;

        private Visit _visit;
        public Visit Visit
        {
            get { return _visit; }
            set { _visit = value; _SendPropertyChanged("Visit"); }
        }

        public bool IsAcquireApp => State.IsAquireApplication;
    }
}
