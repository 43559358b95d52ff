using System;

namespace ralvaTra.Patient.ViewModels
{
    /// <summary>
    /// Raised by the edit view models when the user ends an edit, saved or cancelled.
    /// </summary>
    public class OperationCompletedEventArgs : EventArgs
    {
        public enum OperationType
        {
            Save,
            Cancel
        }

        public OperationType Type { get; private set; }

        public OperationCompletedEventArgs(OperationType type)
        {
            Type = type;
        }
    }
}
