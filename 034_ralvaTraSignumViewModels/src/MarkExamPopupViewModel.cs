using ralvaTra.Signum.Data;
using ralvaTra.Signum.ViewModels.Video;
using Toolbox.Utils;

namespace ralvaTra.Signum.ViewModels
{
    /// <summary>
    /// This is the ViewModel for the view MarkExamPopup.xaml
    /// </summary>
    public partial class MarkExamPopupViewModel : SignumViewModelBase
    {
        #region Private variables ..............................................................

        /// <summary>
        /// Backing fields for the two flags the popup offers for the exam.
        /// </summary>
        private bool _markPruned;
        private bool _markReviewed;
        /// <summary>
        /// Commands are created lazily on first access and then reused, so a binding always sees
        /// the same instance.
        /// </summary>
        private Command _bfOkCommand;
        private Command _bfCancelCommand;

        #endregion Private variables ...........................................................

        #region Constructor ....................................................................

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="state">The state.</param>
        public MarkExamPopupViewModel(ReaderStateManager state)
            : base(state)
        {
        }

        /// <summary>
        /// Adds nothing to the base cleanup.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
        }
        #endregion Constructor .................................................................

        #region Public properties ..............................................................

        /// <summary>
        /// Gets or sets a value indicating whether the exam should be marked
        /// as pruned.
        /// </summary>
        public bool MarkPruned
        {
            get { return _markPruned; }
            set
            {
                // Raises change notification on every set, even when the value is unchanged.
                _markPruned = value;
                _SendPropertyChanged("MarkPruned");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the exam should be marked
        /// as reviewed.
        /// </summary>
        public bool MarkReviewed
        {
            get { return _markReviewed; }
            set
            {
                _markReviewed = value;
                _SendPropertyChanged("MarkReviewed");
            }
        }

        /// <summary>
        /// Gets the command for the Ok button;
        /// </summary>
        public Command OkCommand
        {
            get
            {
                // Not locked, so it is meant to be reached from the UI thread only; the
                // can-execute and execute handlers live in the other part of this partial class.
                if (_bfOkCommand == null)
                    _bfOkCommand = new Command(new Command.OnCanExecuteDelegate(_CanOk),
                        new Command.OnExecuteDelegate(_ExecuteOk));

                return _bfOkCommand;
            }
        }

        /// <summary>
        /// Gets the command for the Cancel button;
        /// </summary>
        public Command CancelCommand
        {
            get
            {
                // Same lazy creation as OkCommand, with its own can-execute and execute handlers.
                if (_bfCancelCommand == null)
                    _bfCancelCommand = new Command(new Command.OnCanExecuteDelegate(_CanCancel),
                        new Command.OnExecuteDelegate(_ExecuteCancel));

                return _bfCancelCommand;
            }
        }
        #endregion Public properties ...........................................................
    }
}
