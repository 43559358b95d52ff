/*
 * Adds a confirmation to patient saving when the edited patient's identity properties differ from
 * the stored record, using the ongoing-recording wording while a recording runs. Answering Yes
 * reselects the stored patient and abandons the save. Otherwise the patient info is passed to the
 * recorder before the base save. Any exception is logged and exposed through Error.
 */
using ralvaTra.Acquire.ViewModels.Logics;
using ralvaTra.Localization;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.Extensions;
using ralvaTra.Patient.ViewModels;
using log4net;
using System;
using Toolbox.Utils.Interfaces;

namespace ralvaTra.Acquire.ViewModels.Routine
{
    public class RoutineEditPatientViewModel : EditPatientViewModel
    {
        public RecorderProxy RecorderProxy { get; set; }
        public RoutineEditPatientViewModel(IPatientData source, PatientStateManager state, RecorderProxy recorder) : base(source, state)
        {
            RecorderProxy = recorder;
        }

        public override void ExecuteSavePatient()
        {
            try
            {
                var src = _PatientDataSource.GetPatient(Patient.PatientId);
                // A patient not found in the store skips the question and is saved directly.
                if (src != null && !Patient.HasSameIdentityProperties(src))
                {
                    var mbResult = RecorderProxy.HasStartedRecording ?
                        _GetService<IMessageBoxService>().ShowYesNoQuestion(Strings.EditOngoingRecordingString, Strings.EditOngoingRecordingInformationString)
                        : _GetService<IMessageBoxService>().ShowYesNoQuestion(Strings.ModifyPatientString, string.Format(_LoadString("EditExistingPatientPropertiesString"), src.FullName));
                        
                    if (mbResult == MessageBoxResult.Yes)
                    {
                        SelectedPatient = src;
                        return;
                    }
                }
                
                // Runs whether or not a recording has started.
                RecorderProxy.SetInfo(new PatientInfo(Patient));
                base.ExecuteSavePatient();
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                Error = ex;
            }
        }
    }
}
