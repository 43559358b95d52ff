/*
 * A review display that registers itself in the shared service container as soon as it is
 * constructed. By default it shows the all-channel perspective with the as-recorded montage. Its
 * event layer is on only while the state reports a logged-in user, and this is rechecked with each
 * packet batch. It also exposes a trace margin for the view.
 */
using Toolbox.VideoControl;
using ralvaTra.Patient.Data;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using ralvaTra.Signum.ViewModels.Video;
using ralvaTra.Patient.ViewModels;
using System.Linq;
using ralvaTra.Signum.LittleHelper.Wcf;
using System.ServiceModel;
using System;
using ralvaTra.Signum.ViewModels.Logics;
using Toolbox.Utils;
using System.Windows;

namespace ralvaTra.Signum.ViewModels
{
    public class RoutineReviewDisplayViewModel : ReviewDisplayViewModel
    {
        public RoutineReviewDisplayViewModel(SignumStateManager state, IPatientData patientData, PatientStateManager patientState)
            : base(state, patientData, patientState)
        {
            // As soon as the Display starts we add it as a service to be used inside the ChannelsControl (SignallViewModel in base).
            ServiceContainer.Current.AddService<IReviewDisplay>(this);
        }

        #region Override methods ......................................................

        protected override void _ApplyDefaultPerspective()
        {
            State.PerspectiveSelector.ApplyPerspective(PerspectiveChangedProperties.AllChannelControl);
            // Single throws unless the perspective holds exactly one montage with the as-recorded
            // id.
            State.PerspectiveSelector.SetMontage(State.Perspective.Montages.Single(m => m.MontageId == Montage.AsRecordedMontageId), true);
            _SetInfo(
                new UseAsRecordedInfo(true, true, DateTime.MinValue));
        }

        protected override void _AddPackets(IPacket[] packets)
        {
            // Base handling runs first. The login check then follows on every batch, so a login or
            // logout takes effect with the next packets.
            base._AddPackets(packets);

            // A null State counts as logged out. Comparing first avoids setting EventLayerEnabled
            // when nothing changed.
            var eventLayerEnabled = State?.IsLoggedIn == true;
            if (eventLayerEnabled != EventLayerEnabled)
                EventLayerEnabled = eventLayerEnabled;
        }

        #endregion Override methods ...................................................

        private Thickness _traceMargin;

        /// <summary>
        /// Room kept free above and below the traces (the recording station leaves space for its
        /// overlays).
        /// </summary>
        public Thickness TraceMargin
        {
            get { return _traceMargin; }
            set
            {
                _traceMargin = value;
                _SendPropertyChanged();
            }
        }
    }
}
