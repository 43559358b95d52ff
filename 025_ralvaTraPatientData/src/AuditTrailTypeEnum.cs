/*
 * Numbers the kinds of audit trail entry from 1: created, modified, accessed and deleted.
 */
namespace ralvaTra.Patient.Data
{
    public enum AuditTrailTypeEnum
    {
        Created = 1,
        Modified = 2,
        Accessed = 3,
        Deleted = 4
    }
}
