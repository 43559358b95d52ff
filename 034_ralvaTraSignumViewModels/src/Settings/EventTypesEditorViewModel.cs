/*
 * Routes the base class's add, duplicate and delete commands to event-type operations on a shared
 * EventEditorViewModel. This class keeps no event-type state of its own, so that editor decides
 * both whether each command is enabled and what it does.
 */
namespace ralvaTra.Signum.ViewModels.Settings
{
    public class EventTypesEditorViewModel : ItemActionsViewModelBase
    {
        private EventEditorViewModel _eventEditorViewModel;
       
        public EventTypesEditorViewModel(SignumStateManager state, EventEditorViewModel eventEditorViewModel) : base(state)
        {
            _eventEditorViewModel = eventEditorViewModel;
        }

        /// <summary>
        /// CanAddItem is not overridden, so adding stays enabled through the base default of true.
        /// </summary>
        protected override void ExecuteAddItem()
        {
            _eventEditorViewModel.ExecuteAddEventType();
        }

        protected override bool CanDuplicateItem()
        {
            return _eventEditorViewModel.CanCopyEventType();
        }

        protected override void ExecuteDuplicateItem()
        {
            _eventEditorViewModel.ExecuteCopySelectedEventType();
        }

        protected override bool CanDeleteItem()
        {
            return _eventEditorViewModel.CanDeleteEventType();
        }

        protected override void ExecuteDeleteItem()
        {
            _eventEditorViewModel.ExecuteDeleteSelectedEventType();
        }
    }
}
