/*
 * Builds six commands (add, delete, duplicate, move up, move down and rename) and binds each one
 * to a pair of protected virtual Can and Execute hooks, so subclasses only override the hooks they
 * need. Every command calls a private wrapper that runs its hook through _ExecuteCommand or
 * _CanExecuteCommand. An exception from an action is stored in State.Error, while an exception
 * from a can-check just disables the command. Delete asks the user for a yes/no confirmation
 * before its hook runs. Every can-check returns true by default, add by default sets
 * EditSelectedItem, and the other five actions do nothing.
 */
using ralvaTra.Patient.ViewModels;
using System;
using Toolbox.Utils;
using Toolbox.Utils.Interfaces;

namespace ralvaTra.Signum.ViewModels.Settings
{
    public class ItemActionsViewModelBase : SettingsViewModelBase
    {
        public Command AddItemCommand { get; protected set; }
        public Command DeleteItemCommand { get; protected set; }
        public Command DuplicateItemCommand { get; protected set; }
        public Command MoveItemUpCommand { get; protected set; }
        public Command MoveItemDownCommand { get; protected set; }
        public Command RenameItemCommand { get; protected set; }

        private bool _editSelectedItem;

        public bool EditSelectedItem
        {
            get
            {
                return _editSelectedItem;
            }
            set
            {
                _editSelectedItem = value;
                // The notification is sent on every assignment, even when the value does not
                // change.
                _SendPropertyChanged("EditSelectedItem");
            }
        }

        /// <summary>
        /// Passes a null patient state to the two-argument constructor.
        /// </summary>
        public ItemActionsViewModelBase(SignumStateManager state) : this(state, null)
        { }

        public ItemActionsViewModelBase(SignumStateManager state, PatientStateManager patientState) : base(state, patientState)
        {
            _InitializeCommands();
        }

        private void _InitializeCommands()
        {
            AddItemCommand = new Command(_CanAddItem, _ExecuteAddItem);
            DeleteItemCommand = new Command(_CanDeleteItem, _ExecuteDeleteItem);
            DuplicateItemCommand = new Command(_CanDuplicateItem, _ExecuteDuplicateItem);
            MoveItemUpCommand = new Command(_CanMoveItemUp, _ExecuteMoveItemUp);
            MoveItemDownCommand = new Command(_CanMoveItemDown, _ExecuteMoveItemDown);
            RenameItemCommand = new Command(_CanRenameItem, _ExecuteRenameItem);
        }

        /// <summary>
        /// Any exception from the hook is caught and assigned to State.Error instead of being
        /// rethrown, so it surfaces through the shared state and not out of the command.
        /// </summary>
        private void _ExecuteCommand(Action command)
        {
            try
            {
                command();
            }
            catch (Exception ex)
            {
                State.Error = ex;
            }
        }

        /// <summary>
        /// If a can-check throws, the exception is swallowed and the method returns false, which
        /// leaves the command disabled.
        /// </summary>
        private bool _CanExecuteCommand(Func<bool> command)
        {
            try
            {
                return command();
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        

        /// <summary>
        /// The default add only turns on EditSelectedItem. An override that does not call the base
        /// must set that flag itself if editing should start.
        /// </summary>
        protected virtual void ExecuteAddItem()
        {
            EditSelectedItem = true;
        }
        private void _ExecuteAddItem()
        {
            _ExecuteCommand(ExecuteAddItem);
        }

        private bool _CanAddItem()
        {
            return _CanExecuteCommand(CanAddItem);
        }

        protected virtual bool CanAddItem()
        {
            return true;
        }

        protected virtual void ExecuteDeleteItem()
        {
        }

        /// <summary>
        /// This wrapper is virtual, unlike the others, so a subclass can change or skip the
        /// confirmation. Only a No answer cancels. The dialog call runs outside _ExecuteCommand, so
        /// an exception from it is not captured in State.Error.
        /// </summary>
        protected virtual void _ExecuteDeleteItem()
        {
            if (_GetService<IMessageBoxService>().ShowYesNoQuestion(_LoadString("ConfirmDeleteString"), _GetDeleteItemConfirmationMessage()) == MessageBoxResult.No)
                return;
            _ExecuteCommand(ExecuteDeleteItem);
        }

        /// <summary>
        /// Supplies the second argument of the yes/no question. Override it to word the question
        /// for a particular item type.
        /// </summary>
        protected virtual string _GetDeleteItemConfirmationMessage()
        {
            return _LoadString("DeleteSelectedItemQuestion");
        }

        private bool _CanDeleteItem()
        {
            return _CanExecuteCommand(CanDeleteItem);
        }

        protected virtual bool CanDeleteItem()
        {
            return true;
        }

        protected virtual void ExecuteDuplicateItem()
        {
        }
        private void _ExecuteDuplicateItem()
        {
            _ExecuteCommand(ExecuteDuplicateItem);
        }

        private bool _CanDuplicateItem()
        {
            return _CanExecuteCommand(CanDuplicateItem);
        }

        protected virtual bool CanDuplicateItem()
        {
            return true;
        }

        protected virtual void ExecuteMoveItemUp()
        {
        }
        private void _ExecuteMoveItemUp()
        {
            _ExecuteCommand(ExecuteMoveItemUp);
        }

        private bool _CanMoveItemUp()
        {
            return _CanExecuteCommand(CanMoveItemUp);
        }

        protected virtual bool CanMoveItemUp()
        {
            return true;
        }

        protected virtual void ExecuteMoveItemDown()
        {
        }
        private void _ExecuteMoveItemDown()
        {
            _ExecuteCommand(ExecuteMoveItemDown);
        }

        private bool _CanMoveItemDown()
        {
            return _CanExecuteCommand(CanMoveItemDown);
        }

        protected virtual bool CanMoveItemDown()
        {
            return true;
        }

        protected virtual void ExecuteRenameItem()
        {
        }

        private void _ExecuteRenameItem()
        {
            _ExecuteCommand(ExecuteRenameItem);
        }

        private bool _CanRenameItem()
        {
            return _CanExecuteCommand(CanRenameItem);
        }

        protected virtual bool CanRenameItem()
        {
            return true;
        }
    }
}
