using System;

namespace ralvaTra.Signum.Data;

/// <summary>
/// Status values carried in job status events; Completed and Error are final states.
/// </summary>
public enum JobStatus
{
    Pending,
    Processing,
    Completed,
    Error
}

/// <summary>
/// Delegate to Job progress of an elapsed time proces
/// eg. copy
/// </summary>
public delegate void JobStatusChangedEventHandler(object sender, JobStatusChangedEventArgs e);

/// <summary>
/// Background job for one exam; Resume takes the same parameters as Start to carry on an earlier
/// operation.
/// </summary>
public interface IJob
{
    void Start(Guid operationId, Guid examId, string parameters);

    void Resume(Guid guid, Guid examId, string parameters);

    event JobStatusChangedEventHandler? JobStatusChanged;
}
