/*
 * Search criteria for a bulk exam operation: archived flag, source workflow state, optional target
 * state, a recorded-before cutoff and a result limit.
 */
using System;
using System.Runtime.Serialization;
using ralvaTra.Patient.Extensions;

namespace ralvaTra.Patient.Data
{
    [DataContract]
    public class FindExamsForBulkOperationParams
    {
        [DataMember]
        public bool Archived { get; set; }
        [DataMember]
        public Guid WorkflowStateIdFrom { get; set; }
        [DataMember]
        public Guid? WorkflowStateIdTo { get; set; }
        [DataMember]
        public DateTime RecordedBefore { get; set; }
        [DataMember]
        public int ResultLimits { get; set; }
    }
}
