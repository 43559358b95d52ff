/*
 * Enumerates file import states with fixed values zero to seven; a default-initialized status
 * equals Succeeded, which is zero.
 */
using RuntimeSerializer = System.Runtime.Serialization;

namespace ralvaTra.Patient.Extensions
{
    public enum FileImportStatus
    {
        Succeeded = 0,
        Pending = 1,
        InProgress = 2,
        Failed = 3,
        Error = 4,
        Cancelled = 5,
        Verifying = 6,
        Initializing = 7,
    }
    
}
