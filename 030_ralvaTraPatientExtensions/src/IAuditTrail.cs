/*
 * Declares a COM-visible interface, under a fixed GUID, for adding an audit trail entry to an
 * exam.
 */
using System;
using System.Runtime.InteropServices;

namespace ralvaTra.Patient.Extensions
{
    [ComVisible(true)]
    [Guid("F638F251-6F17-46FA-823F-EF3BF70D9F4E")]
    public interface IAuditTrail
    {
        void AddTrail(Guid examId, Guid auditTrailId, string description);
    }
}
