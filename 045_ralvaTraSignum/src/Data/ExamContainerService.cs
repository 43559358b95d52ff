namespace ralvaTra.Signum.Data
{
    /// <summary>
    /// Only scopes the delegate type and has no members of its own.
    /// </summary>
    public class ExamContainerService
    {
        /// <summary>
        /// Argument indicating if exam has show be closed even if data has not been saved
        /// </summary>
        public delegate bool CloseExamDelegate(bool canCancel);

    }
}
