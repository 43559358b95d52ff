/*
 * Event data carrying an operation id, its new status and a message.
 */
namespace ralvaTra.Patient.Data
{
	using System;

	public class OperationStatusChangedEventArgs : EventArgs
    {
        public Guid OperationId { get; set; }
        public OperationStatus Status { get; set; }
        public string Message { get; set; }
    }
}
