/*
 * Starts the patient client executable named by PatientClientLauncherHelper for the running
 * application's directory. A failed start is reported with a message box and a log entry instead
 * of being thrown.
 */
using ralvaTra.Patient.ViewModels.Logics;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using log4net;

namespace ralvaTra.Patient.Common
{
    public static class PatientClientLauncher
    {
        static ILog _logger = LogManager.GetLogger(typeof(PatientClientLauncher));

        public static void LaunchPatientClient()
        {
            string fileName = null;
            try
            {
                using (Process process = new Process())
                {
                    string patientClientDirectory = System.IO.Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
                    fileName = PatientClientLauncherHelper.GetPatientClientName(patientClientDirectory);
                    // No name was returned, so nothing is started.
                    if (fileName == null)
                        return;
                    process.StartInfo = new ProcessStartInfo(fileName);
                    process.StartInfo.UseShellExecute = false;

                    // Disposing the Process object after Start only releases its handle; the
                    // started client keeps running.
                    process.Start();
                }
            }
            catch (System.Exception ex)
            {
                string exceptionMsg = "Failed to launch patient client from " + fileName;
                MessageBox.Show(exceptionMsg);
                _logger.Error(exceptionMsg, ex);

            }
        }

    }

}
