/*
 * Immutable snapshot of a running file transfer job, passed to progress subscribers. It combines
 * job-wide figures (progress, bit rate, task status, total bytes) with per-file details for the
 * file now being moved. Localized message key and parameters go to the base class, while plain
 * message text and details are stored here.
 */
using Toolbox.Utils.CustomEventArgs;
using Toolbox.Utils.FileTransferManagement;
using System;

namespace Toolbox.Utils.Interfaces
{
    public class FileTransferJobProgressChangedEventArgs : LocalizedMessageEventArgs
    {
        /// <summary>
        /// Argument order differs from the completed-job event: targetId comes after message, and
        /// the three optional localization and detail arguments come last.
        /// </summary>
        public FileTransferJobProgressChangedEventArgs(Guid jobId, double progress, double bitRate,
                                                        TaskStatus taskStatus, string filePath,
                                                        Guid currentFileId,
                                                        long currentFileChunksTransferred,
                                                        TransferFileStatus currentFileStatus,
                                                        long totalTransferredBytes, string message, Guid targetId, string messageResourceKey = null, string[] messageParams = null, string details = null) : base(messageResourceKey, messageParams)
        {
            JobId = jobId;
            Progress = progress;
            BitRate = bitRate;
            TaskStatus = taskStatus;
            // The filePath argument is stored as CurrentFilePath, so it names the file in transit
            // rather than the job as a whole.
            CurrentFilePath = filePath;
            CurrentFileId = currentFileId;
            // This counts chunks of the current file, whereas TotalTransferredBytes counts bytes
            // for the whole job; the two use different units.
            CurrentFileChunksTransferred = currentFileChunksTransferred;
            CurrentFileStatus = currentFileStatus;
            TotalTransferredBytes = totalTransferredBytes;
			this.Message = message;
            TargetId = targetId;
            this.Details = details;
        }
        /// <summary>
        /// All setters are private, so every value is fixed once the event is built.
        /// </summary>
        public Guid JobId { get; private set; }
        public Guid TargetId { get; private set; }
        public double Progress { get; private set; }
        public double BitRate { get; private set; }
        public TaskStatus TaskStatus { get; private set; }
        public string CurrentFilePath { get; private set; }
        public Guid CurrentFileId { get; private set; }
        public Int64 CurrentFileChunksTransferred { get; private set; }
        public TransferFileStatus CurrentFileStatus { get; private set; }
        public Int64 TotalTransferredBytes { get; private set; }
		public String Message { get; private set; }
        public String Details { get; private set; }
    }
}
