/*
 * Entry point that allows one instance per process name, moves the working directory to the
 * executable's folder, then runs the service under the service control manager or, when launched
 * interactively, straight from the console until Enter is pressed.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.ServiceProcess;
using log4net;
using log4net.Config;
using Toolbox.Utils;

namespace ralvaTra.Signum.HomeRecorder.Streaming.Server
{
  internal class Program
  {
    private static readonly ILog _logger = LogManager.GetLogger(typeof(Program));
    private static void Main(string[] args)
    {
      _logger.Info("Starting streaming service (" + Tools.GetThisProcessNameAndVersion() + ")");
      _logger.Info("Allowed protocols for ServicePointManager.SecurityProtocol: " + ServicePointManager.SecurityProtocol);

      using (Process currentProc = Process.GetCurrentProcess())
      {
        // Any other process with the same name, not only this service, counts as a running
        // instance and ends startup here.
        foreach (Process otherProc in Process.GetProcessesByName(currentProc.ProcessName))
        {
          if (otherProc.Id != currentProc.Id)
          {
            _logger.Info("Streaming service already running. Exiting...");
            return;
          }
          otherProc.Dispose();
        }
      }

      string path = "";
      try
      {
        path = AppDomain.CurrentDomain.BaseDirectory;
        // Services are not started in their own folder, so this makes relative paths resolve
        // against the install directory; a failure is only logged.
        Directory.SetCurrentDirectory(path);
      }
      catch (Exception e)
      {
        _logger.Warn("SetCurrentDirectory '" + path + "' failed", e);
      }

      ServiceBase[] servicesToRun = new ServiceBase[] { new HomeRecorderStreamingServer() };
      try
      {
        if (Environment.UserInteractive)
        {
          _logger.Info("Starting from console");
          ((HomeRecorderStreamingServer)servicesToRun[0]).StartFromConsole();
          _logger.Debug("Press Enter to finish ...");
        }
        else
        {
          _logger.Info("Starting as a windows service");
          ServiceBase.Run(servicesToRun);
        }
      }
      catch (Exception e)
      {
        _logger.Error("Unexpected error while starting service", e);
      }
      // Reached even if the console start threw, so the console still waits for Enter and then
      // calls Stop.
      if (Environment.UserInteractive)
      {
        Console.ReadLine();
        _logger.Info("Shutting down");
        servicesToRun[0].Stop();
      }
    }
  }
}
