/*
 * Chooses which patient client executable to start from a given folder.
 */
using log4net;
using System.IO;

namespace ralvaTra.Patient.ViewModels.Logics
{
  public class PatientClientLauncherHelper
  {
    private static ILog _logger = LogManager.GetLogger(typeof(PatientClientLauncherHelper));

    private static string _patientClientAcquire = "Patient.Client.Acquire.Service.exe";
    private static string _patientClientDesktop = "Patient.Client.Desktop.exe";
    private static string _patientClient = "Patient.Client.exe";

    /// <summary>
    /// Returns null when the acquire service executable exists, and the desktop client's path when
    /// that exists. Otherwise it returns the path of Patient.Client.exe without checking that it
    /// exists. The default empty path makes all three names relative to the current directory.
    /// </summary>
    public static string GetPatientClientName(string path = "")
    {
      var patientClientAcquire = Path.Combine(path, _patientClientAcquire);
      var patientClientDesktop = Path.Combine(path, _patientClientDesktop);

      if (File.Exists(patientClientAcquire)) return null;

      if (File.Exists(patientClientDesktop))
        return patientClientDesktop;

      return Path.Combine(path, _patientClient);
    }
  }
}
