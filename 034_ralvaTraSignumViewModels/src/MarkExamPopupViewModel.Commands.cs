namespace ralvaTra.Signum.ViewModels
{
    /// <summary>
    /// The commands of the popup: Ok applies the marks to the open exam, Cancel drops them.
    /// </summary>
    public partial class MarkExamPopupViewModel
    {
        private bool _CanOk()
        {
            return State is ReaderStateManager && (MarkPruned || MarkReviewed);
        }

        /// <summary>
        /// Pruning is done on the server now; the reviewed mark moves the exam to the Reviewed
        /// workflow state when the reader closes it.
        /// </summary>
        private void _ExecuteOk()
        {
            var reader = (ReaderStateManager)State;
            if (MarkPruned)
                reader.Prune();
            if (MarkReviewed)
                reader.ReaderParams.IsMoveExamToReviewedWorkflowStateRequested = true;
        }

        private bool _CanCancel()
        {
            return true;
        }

        private void _ExecuteCancel()
        {
            MarkPruned = false;
            MarkReviewed = false;
        }
    }
}
