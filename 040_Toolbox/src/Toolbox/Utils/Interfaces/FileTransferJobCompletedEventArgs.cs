/*
 * Immutable event data reporting a finished file transfer job: its id, target, final status,
 * progress, file path, job type and message text. The optional localization key and parameters are
 * handed to the base class.
 */
using Toolbox.Utils.CustomEventArgs;
using ralvaTra.Patient.Data;
using System;

namespace Toolbox.Utils.Interfaces
{
    public class FileTransferJobCompletedEventArgs : LocalizedMessageEventArgs
    {
        /// <summary>
        /// Job completed.
        /// </summary>
        public FileTransferJobCompletedEventArgs(Guid targetId, Guid jobId, TaskStatus status,double progress, string path,  String message, FileTransferJobType type, string messageResourceKey = null, string[] messageParams = null, string details = null) : base(messageResourceKey, messageParams)
        {
            JobId = jobId;
            // The targetId argument is exposed as ExamId; callers pass the exam's Guid here.
            ExamId = targetId;
            JobStatus = status;
            Progress = progress;
			FilePath = path;
			// Message keeps the plain text passed in, separate from the resource key and
			// parameters already given to the base constructor.
			this.Message = message;
            JobType = type;
            this.Details = details;
        }
        /// <summary>
        /// Private setters mean subscribers can read but never alter what the constructor recorded.
        /// </summary>
        public Guid JobId { get; private set; }
        public Guid ExamId { get; private set; }
        public string FilePath { get; private set; }
        public TaskStatus JobStatus { get; private set; }
        public double Progress { get; private set; }
        public FileTransferJobType JobType { get; private set; }
		public String Message { get; private set; }
        public String Details { get; private set; }
    }
}
