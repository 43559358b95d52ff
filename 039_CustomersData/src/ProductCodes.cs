/*
 * String constants naming products. Because they are const, their values are copied into each
 * assembly that uses them at compile time, so changing one means rebuilding those assemblies.
 */
namespace Customers.Data
{
    public static class ProductCodes
    {
        public const string DesktopCentrum = "DesktopCentrum";
        public const string DesktopAcquisition = "DesktopAcquisition";
        public const string VideoAcquisition = "VideoAcquisition";
        public const string ERAcquisition = "ERAcquisition";
        public const string ClinicalAcquisition = "ClinicalAcquisition";
        /// <summary>
        /// The field name and value differ here and at ArtifactRemoval. Code that compares strings
        /// sees only the value, such as Seizure.
        /// </summary>
        public const string SeizureDetection = "Seizure";
        public const string ArtifactRemoval = "Artifact";
        public const string Remote = "Remote";
        public const string Trends = "Trends";
        public const string VidAcqLic = "VidAcqLic";
        public const string ExtVitalSigns = "ExtVitalSigns";
        public const string Sleep = "Sleep";

        public const string Centrum = "Centrum";
        public const string Review = "Review";
        public const string Acquire = "Acquire";
        public const string Server = "Server";
        public const string ServerNoUnits = "ServerNoUnits";
        public const string HostedServer = "HostedServer";

        public const string AdditionalServerUnits = "AdditionalServerUnits";
        public const string OneTimeServerUnit = "OneTimeServerUnit";
    }
}
