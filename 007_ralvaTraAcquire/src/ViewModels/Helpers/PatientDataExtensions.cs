using System;
using System.Linq;
using ralvaTra.Patient.Data;
using Toolbox.Utils;

namespace ralvaTra.Acquire.ViewModels
{
    public static class PatientDataExtensions
    {
        /// <summary>
        /// The config sync site of this computer's bed, read from the server (null until a sync set it).
        /// </summary>
        public static Guid? GetConfigSyncSite(this IPatientData data)
        {
            string localhost = Tools.GetLocalhostFQDN();
            return data.GetBeds().FirstOrDefault(b => string.Equals(b.ComputerName?.Trim(), localhost, StringComparison.OrdinalIgnoreCase))?.ConfigSyncSiteId;
        }
    }
}
