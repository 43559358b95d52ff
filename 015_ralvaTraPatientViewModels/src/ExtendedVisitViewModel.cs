/*
 * Makes the visit screens produce ExtendedEditExamViewModel. The visits view model overrides its
 * factory to build ExtendedVisitViewModel, which in turn overrides its edit-exam factory. Both
 * constructors only forward to their base.
 */
#region Using Directives

using ralvaTra.Patient.Data;
using ralvaTra.Patient.Extensions;
using Toolbox.Utils;
using Toolbox.Utils.UITools;

#endregion

namespace ralvaTra.Patient.ViewModels
{
    public class ExtendedVisitsViewModel : VisitsViewModel
    {
        #region Constructor

        public ExtendedVisitsViewModel(IPatientData source, PatientStateManager state)
            : base(source, state)
        {
        }

        #endregion //Constructor

        #region protected override VisitViewModel _GetVisitViewModel(IPatientData source, PatientStateManager state)

        /// <summary>
        /// Visit view models built through this factory are the extended type, so they pass on the
        /// extended edit-exam model.
        /// </summary>
        protected override VisitViewModel _GetVisitViewModel(IPatientData source, PatientStateManager state)
        {
            return new ExtendedVisitViewModel(source, state);
        }

        #endregion //protected override VisitViewModel _GetVisitViewModel(IPatientData source, PatientStateManager state)
    }

    public class ExtendedVisitViewModel : VisitViewModel
    {
        #region Constructor

        public ExtendedVisitViewModel(IPatientData source, PatientStateManager state)
            : base(source, state)
        {
        }

        #endregion //Constructor

        #region protected override EditExamViewModel _CreateEditExamViewModel(IPatientData source, PatientStateManager state)

        /// <summary>
        /// Edit-exam view models built here add the recording and remote control commands.
        /// </summary>
        protected override EditExamViewModel _CreateEditExamViewModel(IPatientData source, PatientStateManager state)
        {
            return new ExtendedEditExamViewModel(source, state);
        }

        #endregion //protected override EditExamViewModel _CreateEditExamViewModel(IPatientData source, PatientStateManager state)
    }
}
