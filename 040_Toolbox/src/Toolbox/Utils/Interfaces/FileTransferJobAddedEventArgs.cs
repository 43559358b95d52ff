/*
 * Event data holding just the Guid of an added file transfer job, fixed at construction.
 */
using System;

namespace Toolbox.Utils.Interfaces
{
    public class FileTransferJobAddedEventArgs : EventArgs
    {
        public FileTransferJobAddedEventArgs(Guid jobId)
        {
            JobId = jobId;
        }
        public Guid JobId { get; private set; }

    }
}
