/*
 * Event data for a piece of new information about a task and exam: title, message, task status and
 * the two ids, set once by the constructor and read-only to callers.
 */
using System;
using Toolbox.Utils.Interfaces;

namespace ralvaTra.Patient.Client.Logics
{
    public class NewInfoEventArgs : EventArgs
    {
        public string Title { get; private set; }
        public string Message { get; private set; }
        public TaskStatus TaskStatus { get; private set; }
        public Guid TaskId { get; private set; }
        public Guid ExamId { get; private set; }

        /// <summary>
        /// Stores each argument as given, without checking for null strings or empty Guids.
        /// </summary>
        public NewInfoEventArgs(string title, string message, TaskStatus status, Guid taskId, Guid examId)
        {
            Title = title;
            Message = message;
            TaskStatus = status;
            TaskId = taskId;
            ExamId = examId; 
        }
    }
}
