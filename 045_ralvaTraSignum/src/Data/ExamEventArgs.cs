/*
 * Event arguments carrying the identifier of an exam, fixed at construction.
 */
using System;

namespace ralvaTra.Signum.Data
{
    public partial class ExamEventArgs : EventArgs
    {
        public Guid ExamId { get; private set; }

        public ExamEventArgs(Guid examId)
        {
            ExamId = examId;
        }
    }
}
