/*
 * Carries one synchronization batch as a WCF data contract: a set of exam ids, two server tick
 * counts and one byte array per kind of entity set. The class does not read or build the arrays
 * itself. It only gives each array a named slot that DataContractSerializer writes and reads.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.ServiceModel;
using ralvaTra.Patient.Data;
using Toolbox;
using Entities = ralvaTra.Patient.Data;
using log4net;

namespace ralvaTra.Patient.Data
{
    /// <summary>
    /// Data container for synchronized data.
    /// </summary>
    [DataContract]
    public class SynchronizedData
    {
        /// <summary>
        /// Exam identifiers travel as plain Guids, unlike the entity sets below, which are all byte
        /// arrays.
        /// </summary>
        [DataMember]
        public Guid[] ExamGuids { get; set; }
        /// <summary>
        /// Members with a bare [DataMember] are always written by DataContractSerializer, so a null
        /// array goes out as an explicit nil element. The two members further down that set
        /// EmitDefaultValue = false leave the element out instead.
        /// </summary>
        [DataMember] public byte[] UpdatedPatients { get; set; }
        [DataMember] public byte[] UpdatedVisits { get; set; }
        [DataMember] public byte[] UpdatedExams { get; set; }
        [DataMember] public byte[] UpdatedReportTypes { get; set; }
        [DataMember] public byte[] UpdatedExamTypes { get; set; }
        [DataMember] public byte[] UpdatedWorkflowStates { get; set; }
        [DataMember] public byte[] AllWorkflow2ExamTypes { get; set; }
        [DataMember] public byte[] UpdatedUsers { get; set; }
        [DataMember] public byte[] UpdatedUserGroups { get; set; }
        [DataMember] public byte[] UpdatedVisitPermissions { get; set; }
        [DataMember] public byte[] UpdatedUserSettings { get; set; }
        [DataMember] public byte[] AllReportType2UserGroups { get; set; }
        [DataMember] public byte[] UpdatedBeds { get; set; }
        [DataMember] public byte[] AllUserSettings2ExamType { get; set; }
        [DataMember] public byte[] UpdatedRoles { get; set; }

        /// <summary>
        /// Updated ReportResults, that is ExamReports and their result Documents / Wordfiles.
        /// </summary>
        [DataMember]
        public byte[] UpdatedReportResults { get; set; }
        [DataMember]
        public byte[] UpdatedWorkareas { get; set; }

        /// <summary>
        /// Server tick count for the batch, kept as a raw long; this class does no conversion to
        /// DateTime and sets no relation to ServerSyncTicksMin.
        /// </summary>
        [DataMember]
        public long ServerSyncTicks { get; set; }

        [DataMember]
        public long ServerSyncTicksMin { get; set; }
        [DataMember] public byte[] AllUser2UserGroups { get; set; }
        [DataMember] public byte[] UpdatedExamDataVerifications { get; set; }
        [DataMember] public byte[] UpdatedExamDataWorkflowMovements { get; set; }

        /// <summary>
        /// ServersAndLicenseSchema is optional
        /// </summary>
        [DataMember(EmitDefaultValue = false, IsRequired = false)]
        public byte[] ServersAndLicenseSchema { get; set; }

        /// <summary>
        /// Audit trails are optional
        /// </summary>
        [DataMember(EmitDefaultValue = false, IsRequired = false)]
        public byte[] UpdatedAuditTrails { get; set; }
        /// <summary>
        /// From here on the default DataMember settings apply again, so these members are expected
        /// in every message.
        /// </summary>
        [DataMember] public byte[] UpdatedSites { get; set; }
        [DataMember] public byte[] UpdatedMonitoringLogs { get; set; }
        [DataMember] public byte[] UpdatedMonitoringTypes { get; set; }
        [DataMember] public byte[] Parameters { get; set; }
    }
}
