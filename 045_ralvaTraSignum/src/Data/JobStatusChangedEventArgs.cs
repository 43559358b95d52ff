using System;

using ralvaTra.Signum.Data.Base;

namespace ralvaTra.Signum.Data
{
    /// <summary>
    /// Event data for a job status change. Any property left unset stays at its default:
    /// Guid.Empty, or null for Message.
    /// </summary>
    public class JobStatusChangedEventArgs
        : EventArgs
    {
        /// <summary>
        /// Represents a measurement Id.
        /// </summary>
        public Guid OperationId { get; set; }

        /// <summary>
        /// Represents the measurement status.
        /// </summary>
        public JobStatus Status { get; set; }

        public string Message { get; set; }
    }
}
