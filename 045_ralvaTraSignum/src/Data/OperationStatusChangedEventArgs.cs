using System;

using ralvaTra.Signum.Data.Base;

namespace ralvaTra.Signum.Data
{
    /// <summary>
    /// Event data for an operation status change. Any property left unset stays at its default:
    /// Guid.Empty, or null for Message.
    /// </summary>
    public class OperationStatusChangedEventArgs
        : EventArgs
    {
        /// <summary>
        /// Represents a measurement Id.
        /// </summary>
        public Guid OperationId { get; set; }

        /// <summary>
        /// Represents the measurement status.
        /// </summary>
        public OperationStatus Status { get; set; }

        public string Message { get; set; }
    }
}
