/*
 * Reuses the base reader view model's construction with the same reader state, patient data and
 * patient state. Both factory overrides return null, so this variant gets no video playback view
 * model and no file menu view model.
 */
using ralvaTra.Patient.Data;
using ralvaTra.Patient.ViewModels;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using ralvaTra.Signum.ViewModels.Video;
using Toolbox.Utils;
using System.Windows;
using System.Windows.Threading;

namespace ralvaTra.Signum.ViewModels
{
    public class HomeRecorderViewModels : ReaderViewModels
    {
        public HomeRecorderViewModels(ReaderStateManager state, IPatientData data, PatientStateManager patientState) : base(state, data, patientState)
        {
        }

        protected override MultiVideoPlayViewModel _CreateVideoPlayViewModel(ReaderStateManager state, PatientStateManager patientState)
        {
            return null;
        }

        protected override FileMenuViewModel _CreateFileMenuViewModel(ReaderStateManager state, IPatientData data, PatientStateManager patientState)
        {
            return null;
        }
    }
}
