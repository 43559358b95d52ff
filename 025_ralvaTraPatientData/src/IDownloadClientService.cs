/*
 * Declares three user prompts: a download notice taking a message and server version, and two
 * questions answered true or false.
 */
namespace ralvaTra.Patient.Data
{
    public interface IDownloadClientService
    {
        void ShowDownloadQuestion(string message, string serverVersion);
        bool ShowUpgradeQuestion();
        bool ShowUpdateAvailableQuestion();
    }
}
