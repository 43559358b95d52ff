/*
 * Builds a client setup download address by inserting a major version number into one fixed
 * address template.
 */
using System;

namespace ralvaTra.Patient.Data
{
    public static class ClientDownloadLocations
    {
        public const String iFENVEZAClientLinkFormat = "https://www.vendor-downloads.example/ieeg/downloads/clients/{0}/fullclientsetup.msi";

        public static String GetClientSetupLink(int majorVersion)
        {
            // For example, 5 fills the {0} slot as "5".
            return String.Format(iFENVEZAClientLinkFormat, majorVersion);
        }
    }
}
