/*
 * Base for the settings view-models: it hooks perspective updates when both the state and its
 * PerspectiveSelector exist, and offers empty virtual hooks for subclasses. The shorter
 * constructors pass null for the missing patient data or patient state.
 */
using ralvaTra.Patient.Data;
using Toolbox.Utils;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.ViewModels.Logics;
using ralvaTra.Patient.ViewModels;
using Toolbox.FFWrapperCLI;
using Toolbox.Utils.ExtensionMethods;
using log4net;

namespace ralvaTra.Signum.ViewModels.Settings
{
    public class SettingsViewModelBase : SignumViewModelBase
    {

        public SettingsViewModelBase(SignumStateManager state, IPatientData patientData, PatientStateManager patientState) : base(state, patientData, patientState)
        {
            // With a null state or selector there is no subscription, so _PerspectiveUpdated is
            // never called.
            if (state != null && state.PerspectiveSelector != null)
            {
                state.PerspectiveSelector.PerspectiveUpdated += _PerspectiveUpdated;
            }
        }

        public SettingsViewModelBase(SignumStateManager state) : this(state, null, null)
        {
        }

        public SettingsViewModelBase(SignumStateManager state, PatientStateManager patientState) : this(state, null, patientState)
        {
        }

        protected virtual void _PerspectiveUpdated(object sender, PerspectiveUpdatedEventArgs e)
        {
        }
        
        /// <summary>
        /// Empty hook; SettingsViewModel calls it last, after notifying its children.
        /// </summary>
        public virtual void OnSettingsEditorClosing()
        {
        }
    }
}
