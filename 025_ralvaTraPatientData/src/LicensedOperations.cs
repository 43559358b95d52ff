/*
 * Defines GUIDs that name licensed operations, together with fixed English descriptions.
 * LicensedOperation pairs an operation id with a name and a unit count. Two ids, Persyst and
 * Optima, count as seizure detection. GetSeizureDetectionDescription gives each of them its own
 * text and rejects every other id. HL7 and CloudArchive have no description property in this
 * class.
 */
#region Usings ▸

using System;

#endregion

namespace ralvaTra.Patient.Data
{
	public class LicensedOperation
	{
		public Guid OperationId { get; set; }
		public String Name { get; set; }
		public Int32 Units { get; set; }
	}

	public class LicensedOperations
	{
		/// <summary>
		/// Guid parsing accepts strings with or without braces, so the mixed styles here give equal
		/// values to equality checks.
		/// </summary>
		public static readonly Guid DataImport = new Guid("{256398AB-45AD-4D8A-B2E8-DBDABBB69A73}");
		public static readonly Guid DataImportVideo = new Guid("{AB766A31-99F6-45E4-8289-E593FBCB7F5E}");
        public static readonly Guid PersystSeizureDetection = new Guid("{E6E251F7-8434-457E-8E2F-9EFCAD45CF8D}");
		public static readonly Guid ArtifactRejection = new Guid("{07E4D494-ADAD-452C-B6AB-7736C6BE6169}");
	    public static readonly Guid HL7 = new Guid("{402A5192-D665-40F8-AE32-2831BB90E9E9}");
	    public static readonly Guid CloudArchive = new Guid("5AFEBC2F-25AF-41B6-B220-C5055FA5FA0E");
        public static readonly Guid SiglaReport = new Guid("D4012EFC-DF11-4C1F-809F-03E3665EB285");
	    public static readonly Guid OptimaSeizureDetection = new Guid("{A86DE1A0-EB20-4402-92D1-B151295ED2FE}");
	    public static readonly Guid ReviewTrend = new Guid("{E6962858-5E97-47FF-8A6D-07CBD1BA6E5D}");
	    public static readonly Guid ArchiveOverdue = new Guid("{FC1B728E-23DD-4E02-9540-6D55975F8AF2}");
	    public static readonly Guid ChargeSiteStorage = new Guid("{D0B1C9C7-5E12-4C1C-8C36-67208A45B6A2}");

        public static bool IsSeizureDetection(Guid operationId)
        {
            // Any other id, Guid.Empty included, gives false.
            return operationId == PersystSeizureDetection || operationId == OptimaSeizureDetection;
        }
        /// <summary>
        /// Each description is a literal English string, not a resource key, so it is not
        /// localized.
        /// </summary>
        public static String DataImportDescription
        {
            get { return "Import exam"; }
        }
        public static String DataImportVideoDescription
        {
            get { return "Import exam with video"; }
        }
        public static String SeizureDetectionDescription
        {
            get { return "Seizure detection"; }
        }
        public static String ArtifactRejectionDescription
        {
            get { return "Artifact removal"; }
        }
        public static String SiglaReportDescription
        {
            get { return "Sigla report"; }
        }
        public static String ReviewTrendDescription
        {
            get { return "Review trend"; }
        }
        public static String ArchiveOverdueDescription
        {
            get { return "Archive overdue"; }
        }
        public static String ArchiveOverdueWithVideoDescription
        {
            get { return "Archive overdue with video"; }
        }

        public static String ChargeSiteStorageDescription
        {
            get { return "Charge sites for storage"; }
        }

        public static string GetSeizureDetectionDescription(Guid operationId)
	    {
            // Every id that is not a seizure-detection id throws ArgumentException naming
            // operationId.
            if (!IsSeizureDetection(operationId)) throw new ArgumentException("The operation must be seizure detection", "operationId");
            if (operationId == PersystSeizureDetection) return "Persyst spike and seizure detection";
	        if (operationId == OptimaSeizureDetection) return "Optima spike and seizure detection";
	        // Reached only if IsSeizureDetection accepts an id that is not matched by the two
	        // checks above.
	        return SeizureDetectionDescription;
	    }
	}
}
