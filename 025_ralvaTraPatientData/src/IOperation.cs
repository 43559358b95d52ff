/*
 * Declares starting and resuming an operation for an exam with string parameters, reporting status
 * changes through an event.
 */
namespace ralvaTra.Patient.Data
{
    public interface IOperation
    {
        void Start(System.Guid operationId, Exam exam, string parameters);

        void Resume(System.Guid guid, Exam exam, string parameters);

        event OperationStatusChangedEventHandler OperationStatusChanged;
    }
}
