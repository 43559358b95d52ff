/*
 * Checks a web location for a newer client build and raises ClientUpdateAvailable when one exists.
 * CheckforClientUpdate blocks the calling thread for five seconds and then downloads a version
 * string. It builds the download link from the configured URL parts, the brand name and the
 * version, and raises the event only when the remote version is higher than the local build
 * number. Network, URI and parse failures are not caught and reach the caller.
 */
using System;
using System.Configuration;
using System.Net;
using ralvaTra.Branding;
using Toolbox.Utils;
using System.Reflection;
using System.Threading;
using log4net;

namespace ralvaTra.Patient.ViewModels
{
    public class ClientUpdateLogics
    {
        public ClientUpdateLogics()
        {
        }

        public event EventHandler<VersionInfoEventArgs> ClientUpdateAvailable;

        public void CheckforClientUpdate(string hostname)
        {
            // Blocks the calling thread for 5 s before any network work, so callers on the UI
            // thread would freeze.
            Thread.Sleep(5000);

            // The URL is the configured base, then the hostname, then "_clientversion.txt"; no
            // separator is added between the parts.
            var urlString = ConfigurationManager.AppSettings["ClientUpdateBaseHostname"] + hostname + "_clientversion.txt";
            var url = new Uri(urlString);

            var webClient = new WebClient();

            var buffer = webClient.DownloadData(url);

            string svnVersion = System.Text.Encoding.ASCII.GetString(buffer);

            // Throws if the downloaded text is not a valid version string.
            var version = new Version(svnVersion);

            string downloadLinkFormat = ConfigurationManager.AppSettings["ClientUpdateDownloadLink"];
            // The configured format uses {0} for the product name ending in ".Client" and {1} for
            // the raw version text.
            string downloadLink = string.Format(downloadLinkFormat, BrandHelper.GetBrand().GetFullBrandName() + ".Client", svnVersion);

            if (_IsPhysicianInstall())
            {
                downloadLink = string.Format(downloadLinkFormat, BrandHelper.GetBrand().GetFullBrandName() + ".Physician.Client", svnVersion);
            }

            VersionInfoEventArgs versionArgs = new VersionInfoEventArgs(downloadLink, version);

            // Compares component by component, so 1.2.10 counts as newer than 1.2.9; an equal or
            // older remote version raises nothing.
            if (version > new Version(Tools.BuildNumber))
            {
                if (ClientUpdateAvailable != null)
                {
                    ClientUpdateAvailable(this, versionArgs);
                }
            }
        }

        bool _IsPhysicianInstall()
        {
            // Lower-casing makes the match case-insensitive, so a path containing "Physician"
            // selects the physician package.
            return  Assembly.GetExecutingAssembly().Location.ToLower().Contains("physician");
        }
    }
}
