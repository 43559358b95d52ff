/*
 * Contract for a minimal amplifier: connect within a timeout, run commands, read setup, status,
 * version and exam info, and set special settings.
 */
using SelraLor.Packets;

namespace SybeTix
{
    public interface ISimpleAmplifier
    {
        bool                            Connect(long timeout_mS);
        void                            Disposing();
        /// <summary>
        /// Callers that omit the timeout get 600 milliseconds.
        /// </summary>
        A_SDK_Response                  Execute_A_Command(A_SDK_Command command, int timeout_mS=600);
        AmplifierSetupResponse          GetAmplifierSetupResponse();
        AmplifierStatus                 GetAmplifierStatus();
        AmplifierVersionInfo            GetAmplifierVersionInfo();
        ExamInfo                        GetExamInfo();
        void                            SetAmplifierSpecialSetting(string key, string value);
    }
}
