/*
 * Declares the amplifier driver contract: connection control, read-only status, setup and current
 * recording command, packet retrieval through GetNextPacket, setters for setup and command, plus
 * Deblock, StopAll and a setup check.
 */
using ralvaTra.Signum.Data.Packets;
using ralvaTra.Patient.Extensions;

namespace ralvaTra.Signum.Data
{
    public interface IAmplifier
    {
        void SetConnection(AmplifierConnection connection);

        bool IsConnected { get; }

        AmplifierConnection GetLastConnection { get; }

        AmplifierStatus AmplifierStatus { get; }

        AmplifierSetup AmplifierSetup { get; }

        RecordingCommand CurrentRecordingCommand { get; }

        IPacket GetNextPacket();

        void SetupAmplifier(AmplifierSetup info);

        void SetRecordingCommand(RecordingCommand info);

        void Deblock();

        void StopAll( bool continueAmbulatoryRecording = false);

        void SetInfo(IInfoBase info);

        void CheckAmplifierSetup();
    }
}
