/*
 * Declares an operation started or resumed with an id, an Exam and a parameter string, which
 * reports through a nullable status-changed event.
 */
using System;
using ralvaTra.Patient.Data;

namespace ralvaTra.Signum.Data;

public enum OperationStatus
{
    Pending,
    Processing,
    Completed,
    Error
}

public delegate void OperationStatusChangedEventHandler(object sender, OperationStatusChangedEventArgs e);

public interface IOperation
{
    void Start(Guid operationId, Exam exam, string parameters);

    void Resume(Guid guid, Exam exam, string parameters);

    event OperationStatusChangedEventHandler? OperationStatusChanged;
}
