/*
 * Shared base for view models that hold a state manager, patient data and a patient state manager.
 * Each constructor fills a different subset of the three, and the rest stay null. The reader-mode
 * flags come from State only when it is a ReaderStateManager, and Dispose drops all three
 * references before the base class cleans up.
 */
using ralvaTra.Patient.Data;
using ralvaTra.Patient.ViewModels;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Toolbox.Utils;

namespace ralvaTra.Signum.ViewModels
{
    public abstract class SignumViewModelBase : ViewModelBase
    {
        #region -- ator --
        public SignumStateManager State { get; private set; }

        protected IPatientData _PatientData { get; private set; }

        protected PatientStateManager _PatientState { get; private set; }

        /// <summary>
        /// The is check also fails when State is null, so the cast is never reached for a null or
        /// non-reader state and the flag is simply false; IsRecorder and IsLightReader follow the
        /// same pattern.
        /// </summary>
        public virtual bool IsPreview
        {
            get { return State is ReaderStateManager && (State as ReaderStateManager).IsPreview; }
        }

        public virtual bool IsRecorder
        {
            get { return State is ReaderStateManager && (State as ReaderStateManager).IsRecorder; }
        }

        public virtual bool IsLightReader
        {
            get { return State is ReaderStateManager && (State as ReaderStateManager).IsLightReader; }
        }

        public virtual bool IsSingleReader
        {
            get { return false; }
        }


        public SignumViewModelBase(SignumStateManager state, IPatientData patientData, PatientStateManager patientStatePatientState)
        {
            _PatientState = patientStatePatientState;
            _PatientData = patientData;
            State = state;
        }
      

        /// <summary>
        /// References are cleared before base.Dispose, so State and the patient members read null
        /// afterwards.
        /// </summary>
        public override void Dispose()
        {
            State = null;
            _PatientData = null;
            _PatientState = null;
            base.Dispose();
        }

        public SignumViewModelBase(SignumStateManager state)
        {
            State = state;
        }
        public SignumViewModelBase(SignumStateManager state, PatientStateManager patientState)
        {
            State = state;
            _PatientState = patientState;
        }

        /// <summary>
        /// State is not set here, so all reader flags report false.
        /// </summary>
        public SignumViewModelBase(IPatientData data, PatientStateManager patientState)
        {
            _PatientData = data;
            _PatientState = patientState;
        }


        #endregion

        /// <summary>
        /// Constant 26, independent of any state.
        /// </summary>
        public double EventHeight 
        {
            get
            {
                return 26;
            }
        }
    }
}
