/*
 * Event data from the update check: the built download link and the remote version, both set once
 * in the constructor.
 */
using System;

namespace ralvaTra.Patient.ViewModels
{
    public class VersionInfoEventArgs : EventArgs
    {
        #region Public Properties, Indexers

        public string DownloadLink { get; private set; }

        public Version VersionInfo { get; private set; }

        #endregion //Public Properties, Indexers

        public VersionInfoEventArgs(string downloadLink, Version versionInfo)
        {
            DownloadLink = downloadLink;
            VersionInfo = versionInfo;
        }
    }
}
