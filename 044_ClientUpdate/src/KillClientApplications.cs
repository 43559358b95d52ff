/*
 * Terminates each running process whose lowercased name contains one of three fixed fragments;
 * CloseRunningApplications is the only public way in.
 */
using System.Diagnostics;

namespace ClientUpdate
{
    public class KillClientApplications
    {
        public KillClientApplications()
        {
        }

        private void _KillRunningApplications()
        {
            foreach (Process p in Process.GetProcesses())
            {
               string processName = p.ProcessName.ToLower();
               // Substring matching means a fragment anywhere in the name counts.
               if (processName.Contains("fenmerio.") ||
                   processName.Contains("ieeg."))
                {
                    try
                    {
                        p.Kill();
                    }
                    catch
                    {
                    }
                }
                // This kill has no guard, so an exception here leaves the loop and reaches the
                // caller, skipping the remaining processes.
                if(p.ProcessName.ToLower().Contains("patient.client"))
                {
                    p.Kill();
                }
            } 
        }

        public void CloseRunningApplications()
        {
            _KillRunningApplications();
        }
    }
}
