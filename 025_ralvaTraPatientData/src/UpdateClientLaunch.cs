/*
 * Locates and launches the branded update client and connects to a local upgrade service. The
 * constructor resolves the client's install folder from the registry App Paths entry: 32-bit view
 * first, then the 64-bit view, then a fixed fallback folder. StartUpdate checks that folder and
 * the executable, then starts the process with upgrade arguments. Connect tries the named-pipe
 * service up to ten times. The static helpers read fields of a semicolon-separated version entry:
 * version, URI, size.
 */
using log4net;
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using ralvaTra.Branding;
using Toolbox.Utils;

namespace ralvaTra.Patient.Data
{
    public class UpdateClientLaunch
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(UpdateClientLaunch));
        string _installPath;
        Version _requiredVersion;
        private string _hostname;

        public UpdateClientLaunch(Version requiredVersion, string hostname)
        {
            // Resolved once per instance; the App Paths subkey searched for is the full brand name
            // followed by ".UpdateClient".
            _installPath = GetInstallPath(BrandHelper.GetBrand().GetFullBrandName() + ".UpdateClient");
            _requiredVersion = requiredVersion;
            _hostname = hostname;
        }

        public bool StartUpdate()
        {
            // A missing folder or executable gives false before anything is started.
            if (!Directory.Exists(_installPath))
            {
                _logger.Error(_installPath + " does not exist!");
                return false;
            }

            string upgradeFilename = BrandHelper.GetBrand().GetFullBrandName() + ".UpdateClient.exe";

            upgradeFilename = Path.Combine(_installPath, upgradeFilename);
            if (!File.Exists(upgradeFilename))
            {
                _logger.Error(upgradeFilename + " does not exist!");
                return false;
            }

            try
            {
                string safeHostname = (_hostname ?? string.Empty).Replace("\"", string.Empty);
                // Disposing the Process object only releases its handle; the update client keeps
                // running and is not waited for.
                using (var process = Process.Start(upgradeFilename, string.Format("/Upgrade /Version={0} /Server=\"{1}\"", _requiredVersion, safeHostname))) { }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
            // Once the executable exists, true is returned whether or not Process.Start succeeded;
            // a launch failure only shows in the log.
            return true;
        }

        public static string GetInstallPath(string applicationName)
        {
            string path = null;

            // The 64-bit view is read only when the 32-bit lookup returns null.
            if ((path = _GetInstallPath(applicationName, RegistryView.Registry32)) == null)
                path = _GetInstallPath(applicationName, RegistryView.Registry64);

            // IsNullOrEmpty also covers an InstallPath value that exists but is empty.
            if (string.IsNullOrEmpty(path))
            {
                _logger.Info("Returning hardcoded location");
                path = @"C:\Program Files (x86)\Fenmerio ehf\" + BrandHelper.GetBrand().GetFullBrandName() + " Upgrades\\";
            }

            return path;
        }

        /// <summary>
        /// A missing subkey makes OpenSubKey return null, and the next call then throws. A missing
        /// InstallPath value fails in ToString. Both are caught and logged here, and null is
        /// returned.
        /// </summary>
        private static string _GetInstallPath(string applicationName, RegistryView view)
        {
            //Enumerate the registry, look for a subkey named applicationName
            //Open the matching subkey and read InstallPath from there
            try
            {
                using (var registryKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view))
                using (var softwareSubKey = registryKey.OpenSubKey("Software", false))
                using (var microsoftSubKey = softwareSubKey.OpenSubKey("Microsoft", false))
                using (var windowsSubKey = microsoftSubKey.OpenSubKey("Windows", false))
                using (var currentVersionSubKey = windowsSubKey.OpenSubKey("CurrentVersion", false))
                using (var appPathsSubKey = currentVersionSubKey.OpenSubKey(@"App Paths", false))
                {
                    // Name match ignores case, so any casing of the application name finds the
                    // subkey.
                    var forceOtherViewSubkeyIndex = appPathsSubKey.GetSubKeyNames().SingleOrDefault(s => s.Equals(applicationName, StringComparison.InvariantCultureIgnoreCase));
                    if (forceOtherViewSubkeyIndex != null)
                        using (var updateClientPathsSubKey = appPathsSubKey.OpenSubKey(forceOtherViewSubkeyIndex, false))
                            return updateClientPathsSubKey.GetValue("InstallPath").ToString();
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }

            return null;
        }

        public static IUpgradeService Connect()
        {
            bool bConnected = false;
            int attempts = 0;
            Exception lastEx = null;
            // attempts is compared before it is incremented, so values 0 through 9 pass and
            // exactly ten tries are made, each failed one followed by a one-second sleep.
            while (!bConnected && attempts++ < 10)
            {
                NetNamedPipeBinding binding = new NetNamedPipeBinding(NetNamedPipeSecurityMode.None);
                binding.ReceiveTimeout = TimeSpan.FromMinutes(10);
                binding.SendTimeout = TimeSpan.FromMinutes(10);
                binding.ReaderQuotas.MaxArrayLength = 2147483646;
                binding.ReaderQuotas.MaxBytesPerRead = 2147483646;
                binding.ReaderQuotas.MaxStringContentLength = 2147483646;
                EndpointAddress endPoint = new EndpointAddress("net.pipe://localhost/iFENVEZAUpgradeService");
                try
                {
                    ChannelFactory<IUpgradeService> factory = new ChannelFactory<IUpgradeService>(binding, endPoint);
                    IUpgradeService client = factory.CreateChannel();
                    // Ping forces a real round trip, so an absent service fails here rather than
                    // on the caller's first call.
                    client.Ping();
                    bConnected = true;
                    return client;
                }
                catch (EndpointNotFoundException)
                {
                    _logger.Debug("Upgrade Service not responding");
                    // A not-found endpoint clears lastEx. If the tenth attempt only found no
                    // endpoint, Connect returns null. Any other last error is rethrown after the
                    // loop.
                    lastEx = null;
                    Thread.Sleep(1000);
                }
                catch (Exception e)
                {
                    lastEx = e;
                    Thread.Sleep(1000);
                }
            }
            if (lastEx == null)
                return null;

            //Rethrow the last exception, we have run out of attempts
            throw lastEx;
        }

        public static Version GetVersion(string versionEntry)
        {
            return new Version(versionEntry.Split(';')[0]);
        }

        public static Uri GetUri(string versionEntry)
        {
            return new Uri(versionEntry.Split(';')[1]);
        }

        public static long GetSize(string versionEntry)
        {
            return long.Parse(versionEntry.Split(';')[2]);
        }

        public static string GetFileName(string versionEntry)
        {
            // Returns the last path segment of the URI, i.e. the file name part.
            return new Uri(versionEntry.Split(';')[1]).Segments.Last();
        }

        public static bool IsLocalPath(string versionEntry)
        {
            // UNC URIs also report IsFile, so this is true for them as well as for local drive
            // paths.
            return new Uri(versionEntry.Split(';')[1]).IsFile;
        }

        public static bool IsUNCPath(string versionEntry)
        {
            return new Uri(versionEntry.Split(';')[1]).IsUnc;
        }

        public static bool IsWebLocation(string versionEntry)
        {
            // Plain negation of IsFile, so any non-file scheme counts as a web location.
            return !new Uri(versionEntry.Split(';')[1]).IsFile;
        }

        public static string GetUNC(string versionEntry)
        {
            // LocalPath turns a file URI back into an operating-system path, e.g. the
            // \\server\share form for a UNC URI.
            return new Uri(versionEntry.Split(';')[1]).LocalPath;
        }

    }
}
