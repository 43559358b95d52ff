/*
 * Entry point of the proxy process, which runs in one of two modes chosen by the first argument.
 * If that argument starts with "PatientNervusWrapper", it is split on '+' into assembly name,
 * class name and recorder process id, and a PatientNervusWrapper is run. Otherwise it must parse
 * as a Guid exam id, and Logics hosts the data access service, over TCP when a second argument
 * reads UseTCPBinding. Before either mode starts, the first rolling log file's name is adjusted so
 * the process does not write to a file another process holds. Main then sleeps in a loop until the
 * chosen object's IsRunning turns false and returns, which ends the process.
 */
using System;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading;
using log4net.Appender;
using log4net.Repository.Hierarchy;
using ralvaTra.Signum.FileFormats.NicOne32;
using System.IO;
using System.Diagnostics;
using System.Linq;
using log4net;

namespace ralvaTra.Signum.NicOneProxy
{
    class Program
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(Program));

        /// <summary>
        /// Win32 ShowWindow command values; SW_HIDE hides the console window.
        /// </summary>
        const int SW_HIDE = 0;
        const int SW_SHOW = 5;

        [DllImport("kernel32.dll")]
        private static extern IntPtr GetConsoleWindow();

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        static void Main(string[] args)
        {
            try
            {
                AppDomain.CurrentDomain.UnhandledException += _UnhandledExceptionHandler;

                bool isPatientNervusWrapper = false;

                if (args.Length >= 1)
                {
                    isPatientNervusWrapper = args[0].StartsWith("PatientNervusWrapper");
                }

                // The log file is changed before the arguments are checked, so even the
                // parameter-count message below goes to the adjusted file.
                RollingFileAppender fileAppender = LogManager.GetRepository().GetAppenders().OfType<RollingFileAppender>().FirstOrDefault();
                if (fileAppender != null)
                {
                    if (isPatientNervusWrapper)
                    {
                        ShowWindow(GetConsoleWindow(), SW_HIDE);
                        // For example, logs\proxy.log becomes logs\proxy.PatientNervus.log in
                        // wrapper mode.
                        fileAppender.File = AddToFileName(fileAppender.File, ".PatientNervus");
                    }

                    fileAppender.File = FindFileNotInUse(fileAppender.File);
                    // ActivateOptions is what makes the appender switch to the new File value.
                    fileAppender.ActivateOptions();
                }

                if (args.Length != 1 && args.Length != 2)
                {
                    _logger.Info("Can't start NicOneProxy. Parameter count is not 1 or 2 but " + args.Length);
                    return;
                }

                _logger.Info("Starting NicOneProxy" + (isPatientNervusWrapper ? " in PatientNervusWrapper mode" : ""));

                // OR-ing adds TLS 1.1, 1.2 and 1.3 to whatever protocols are already enabled
                // instead of replacing them.
                ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12 | SecurityProtocolType.Tls13;
                _logger.Info("Allowed protocols for ServicePointManager.SecurityProtocol: " + ServicePointManager.SecurityProtocol);
                _logger.Info("Parameters: " + args[0]);

                if (isPatientNervusWrapper)
                {
                    // For example, "PatientNervusWrapper+Asm+Cls+4711" gives parts 1 to 3 as
                    // assembly, class and process id; fewer than four parts throw
                    // IndexOutOfRangeException, which the outer catch logs.
                    var argumentsForWrapper = args[0].Split(new char[] { '+' });
                    PatientNervusWrapper wrapper = new PatientNervusWrapper(argumentsForWrapper[1],
                                                                            argumentsForWrapper[2],
                                                                            argumentsForWrapper[3]);
                    wrapper.Start();

                    while (wrapper.IsRunning)
                    {
                        Thread.Sleep(50);
                    }
                    _logger.Info("Exit");
                    return;
                }
                Guid examId;
                if (!Guid.TryParse(args[0], out examId))
                {
                    _logger.Info(string.Format("Can't parse {0} as Guid", args[0]));
                    return;
                }

                BindingType bindingType = BindingType.NetNamedPipe;
                // Any other second argument keeps the named-pipe binding.
                if (args.Length > 1 && string.Equals(args[1], "UseTCPBinding", StringComparison.OrdinalIgnoreCase))
                {
                    bindingType = BindingType.NetTcp;
                }

                _logger.Info("Creating Logics");
                Logics logics = new Logics(examId);
                _logger.Info("Calling Logics.Start");
                logics.Start(bindingType);
                _logger.Info("Logics.Start done");

                // IsRunning is cleared by event handlers, not by this thread, so this loop only
                // waits for that change.
                while (logics.IsRunning)
                {
                    Thread.Sleep(10);
                }
                _logger.Info("Process Killed");
            }
            catch (Exception ex)
            {
                _logger.Fatal(ex);
            }
        }

        /// <summary>
        /// Only logs; whether the process terminates is reported by IsTerminating, not decided
        /// here.
        /// </summary>
        private static void _UnhandledExceptionHandler(object sender, UnhandledExceptionEventArgs e)
        {
            Exception unhandledEx = (Exception)e.ExceptionObject;
            _logger.Fatal("Unhandled exception. Terminate: " + e.IsTerminating, unhandledEx);
        }

        /// <summary>
        /// Tries the name as given, then with _A through _Z added before the extension: if
        /// proxy.log is locked, proxy_A.log, proxy_B.log and so on up to proxy_Z.log are tried.
        /// Each suffix is added to the original name rather than accumulated, and if all 27 names
        /// are in use the original is returned anyway.
        /// </summary>
        private static string FindFileNotInUse(string pathname)
        {
            char fileNameExtender = 'A';
            string pathNewFileName = pathname;
            bool canUseNewFileName = false;
            // CanUseFile runs before the range test, so the _Z candidate is still checked after
            // the last increment.
            while (!(canUseNewFileName = CanUseFile(pathNewFileName)) && fileNameExtender <= 'Z')
            {
                pathNewFileName = AddToFileName(pathname, string.Format("_{0}", fileNameExtender));
                ++fileNameExtender;
            }
            if (canUseNewFileName)
            {
                return pathNewFileName;
            }
            return pathname;
        }

        /// <summary>
        /// A missing file counts as usable. An existing one is usable only if it can be opened for
        /// read and write while others may read, which fails while another handle conflicts, such
        /// as one open for writing.
        /// </summary>
        private static bool CanUseFile(string pathname)
        {
            bool canUse = false;
            FileStream fileInt = null;
            try
            {
                if (File.Exists(pathname))
                    fileInt = File.Open(pathname, FileMode.Open, FileAccess.ReadWrite, FileShare.Read);

                canUse = true;
            }
            catch (Exception)
            {
                canUse = false;
            }
            finally
            {
                if (fileInt != null)
                    fileInt.Close();
            }
            return canUse;
        }

        /// <summary>
        /// Inserts the text between the file name and its extension and keeps the directory.
        /// </summary>
        private static string AddToFileName(string pathname, string addToFilename)
        {
            var fileNameWithoutExtension = System.IO.Path.GetFileNameWithoutExtension(pathname);
            var dir = System.IO.Path.GetDirectoryName(pathname);
            var extension = System.IO.Path.GetExtension(pathname);
            return System.IO.Path.Combine(dir, fileNameWithoutExtension + addToFilename + extension);
        }
    }
}
