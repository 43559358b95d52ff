/*
 * Serializes reads and info updates on a standalone reader, and disables the calibration check in
 * the settings view model. Read and SetInfo both lock the same reader object, so an info update
 * never runs during a read. Display packets from a read have their series initialized before the
 * results are returned.
 */
using System;

using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using ralvaTra.Signum.ViewModels;
using ralvaTra.Signum.ViewModels.Logics;
using ralvaTra.Signum.ViewModels.Settings;

/********************************************************************/

namespace ralvaTra.Signum.Standalone
{
    public class StandaloneReadServiceProxy : ReadServiceProxy
    {
        /// <summary>
        /// The "as" cast yields null if _reader is not a StandaloneReader.
        /// </summary>
        private StandaloneReader _standaloneReader 
                         => _reader as StandaloneReader; // Internal use

        public StandaloneReadServiceProxy(StandaloneReader reader, StandaloneReaderStateManager state) : base(reader, state)
        {
        }

        public override IPacket[] Read(DateTime start, TimeSpan duration, Guid supplier)
        {
            IPacket[] results;

            // Concurrency concerns:
            lock (_reader)
            {
                // Packets are read and prepared under one lock, so SetInfo cannot change the
                // reader between the two steps.
                results = _standaloneReader.ReadPackets(start, duration, supplier);

                foreach (var packet in results)
                {
                    // Packets that are not DisplayPackets are returned unchanged.
                    var displayPacket = packet as DisplayPacket;

                    if (displayPacket != null)
                    {
                        foreach (DisplaySerie serie in displayPacket)
                        {
                            serie.InitializeX(false);
                        }
                    }
                }
            }

            return results;
        }

        public override void SetInfo(byte[] infoBase, Guid infoType, Guid supplier)
        {
            // Concurrency concerns:
            lock (_reader)
            {
                // Uses the same lock as Read.
                base.SetInfo(infoBase, infoType, supplier);
            }
        }
    }

    public class StandaloneSettingsViewModel : SettingsViewModel
    {
        public StandaloneSettingsViewModel(SignumStateManager state, Patient.Data.IPatientData patientData, Patient.ViewModels.PatientStateManager patientStateProxy) : base(state, patientData, patientStateProxy)
        {
            // Runs after the base constructor, so it overrides whatever value the base set.
            ConfigurationViewModel.CalibrationViewModel.CheckCalibration = false;
        }
    }

}
