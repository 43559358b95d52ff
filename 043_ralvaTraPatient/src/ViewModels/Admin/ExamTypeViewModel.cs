using System;
using System.ComponentModel;
using ralvaTra.Patient.Data;

namespace ralvaTra.Patient.ViewModels.Admin
{
    /// <summary>
    /// Administration of the exam types: the selected type is edited in place and saved when
    /// another one is selected or the exam types are reloaded.
    /// </summary>
    public class ExamTypeViewModel : PatientViewModelBase
    {
        private ExamType _selectedExamType;
        private bool _changed;

        public ExamTypeViewModel(IPatientData source, PatientStateManager state) : base(source, state, true)
        {
        }

        public ExamType[] ExamTypes => State.ExamTypes;

        public ExamType SelectedExamType
        {
            get { return _selectedExamType; }
            set
            {
                if (_selectedExamType == value)
                    return;
                _PreRefreshSave();
                if (_selectedExamType != null)
                    _selectedExamType.PropertyChanged -= _SelectedExamTypePropertyChanged;
                _selectedExamType = value;
                if (_selectedExamType != null)
                    _selectedExamType.PropertyChanged += _SelectedExamTypePropertyChanged;
                _SendPropertyChanged("SelectedExamType");
            }
        }

        /// <summary>
        /// Writes a changed selected exam type; a failure goes to State.Error.
        /// </summary>
        protected virtual void _PreRefreshSave()
        {
            if (!_changed || _selectedExamType == null)
                return;
            _changed = false;
            try
            {
                _PatientDataSource.UpdateExamType(_selectedExamType);
            }
            catch (Exception e)
            {
                State.Error = e;
            }
        }

        protected virtual void _SelectedExamTypePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            _changed = true;
        }

        protected override void _StaticDataRefreshed(RefreshHint hint)
        {
            if ((hint & RefreshHint.ExamTypes) == 0)
                return;
            _PreRefreshSave();
            _SendPropertyChanged("ExamTypes");
        }
    }
}
