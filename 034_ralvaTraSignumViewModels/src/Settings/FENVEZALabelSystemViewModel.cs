/*
 * Edits the settings list of label systems and tracks which head label is selected. New systems
 * get a fresh Guid, and copies get a unique name; both are added to LabelSystems and selected. A
 * system can be deleted only if it is not predefined and no editable perspective refers to its id.
 * If a perspective does, an error naming those perspectives is shown instead. The head-label
 * selection is stored as an index into HeadLabels and is reset to -1 whenever the group view model
 * reports a SelectedLabelSystem change or the config cache reports an applied change. A nested
 * FENVEZALabelViewModel is built with this instance as its parent, and it is told that the editor
 * is closing before the base class is.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ralvaTra.Patient.Data;
using ralvaTra.Signum.Data;
using Toolbox.Utils;
using Toolbox.Utils.Interfaces;

namespace ralvaTra.Signum.ViewModels.Settings
{
    /// <summary>
    /// Settings view model for label systems. It owns the nested FENVEZA label editor and resets label
    /// selection whenever the system or the config changes.
    /// </summary>
    public class FENVEZALabelSystemViewModel : LabelViewModelBase
    {
        #region Properties
        /// <summary>
        /// Nested FENVEZA label editor, given this instance as its parent so it can reach the
        /// shared selection.
        /// </summary>
        public FENVEZALabelViewModel FENVEZALabelViewModel { get; private set; }
        #endregion //Properties

        #region Constructors
        public FENVEZALabelSystemViewModel(SignumStateManager state, MontageGroupViewModel groupVm)
            : base(state, groupVm)
        {
            // The cache handler is attached in _ConfigLoaded, so it is added only after the config
            // has loaded.
            State.ConfigLoaded += new Action(_ConfigLoaded);
            this.FENVEZALabelViewModel = new FENVEZALabelViewModel(state, groupVm, this);
            // When the group view model reports a change of SelectedLabelSystem, the stored
            // head-label index is cleared.
            groupVm.PropertyChanged += _GroupVmPropertyChanged;
        }

        public override void OnSettingsEditorClosing()
        {
            // The nested editor is notified before the base closing logic runs.
            FENVEZALabelViewModel.OnSettingsEditorClosing();
            base.OnSettingsEditorClosing();
        }

        private void _ConfigLoaded()
        {
            State.ConfigCache.ConfigCacheStatusChanged += _ConfigCacheStatusChanged;
        }

        public override void Dispose()
        {
            State.ConfigLoaded -= _ConfigLoaded;
            // ConfigCache may be null here, so the cache handler is detached only when a cache
            // exists.
            if (State.ConfigCache != null)
            {
                State.ConfigCache.ConfigCacheStatusChanged -= _ConfigCacheStatusChanged;
            }
            base.Dispose();
        }

        private void _GroupVmPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // An index of -1 makes SelectedLabel return null until a label is chosen again.
            if (e.PropertyName == nameof(SelectedLabelSystem))
                SelectedLabelIndex = -1;
        }
        #endregion //Constructors

        #region AddItemCommand
        protected override void ExecuteAddItem()
        {
            LabelSystem labelSystem = new LabelSystem();
            labelSystem.LabelSystemId = Guid.NewGuid();
            labelSystem.LabelSystemName = "New Label System";
            LabelSystems.Add(labelSystem);
            SelectedLabelSystem = labelSystem;
            // The new system is already in the list and selected when the base add logic runs.
            base.ExecuteAddItem();
        }
        #endregion //AddItemCommand

        #region DeleteItemCommand
        protected override bool CanDeleteItem()
        {
            // Predefined systems, recognised by their id, can never be deleted.
            return SelectedLabelSystem != null && !ralvaTra.Signum.Data.LabelSystems.IsPredefined(SelectedLabelSystem.LabelSystemId);
        }

        protected override void ExecuteDeleteItem() //Just removes item localy.
        {
            LabelSystem labelSystem = this.SelectedLabelSystem;
            var ix = LabelSystems.IndexOf(this.SelectedLabelSystem);

            // Selection moves to the previous neighbour, or to the next one when the deleted item
            // is first. With three systems, deleting index 0 selects index 1, and deleting index 2
            // selects index 1. With a single system the selection is left unchanged.
            if (ix > 0)
                this.SelectedLabelSystem = LabelSystems[ix - 1];

            else if (ix < (this.LabelSystems.Count - 1))
                this.SelectedLabelSystem = LabelSystems[ix + 1];

            // The item is removed only after the selection has moved, so the selection never
            // points at a removed entry.
            LabelSystems.Remove(labelSystem);
        }

        protected override void _ExecuteDeleteItem()
        {
            var perspectives = State.ConfigCache.PerspectivesEditable.Where(p => p?.LabelSystemId == SelectedLabelSystem?.LabelSystemId).ToList();

            // If any perspective uses the system, deletion is refused and the method returns. The
            // error is shown only when a message box service is registered.
            if (perspectives.Count > 0)
            {
                IMessageBoxService mbs = ServiceContainer.Current.GetService<IMessageBoxService>();

                if (mbs != null)
                {
                    string messageString = _LoadString("LabelSystemIsUsedByPerspectivesString");
                    string quotedList = perspectives.Select(p => p.Name).ToArray().GetQuotedList();
                    // The loaded format string receives the system name and the quoted list of
                    // perspective names as its two arguments.
                    string message = string.Format(messageString,
                        SelectedLabelSystem.Name,
                        quotedList);

                    mbs.ShowErrorMessage(_LoadString("ErrorString"), message);
                }
                return;
            }
            else
                base._ExecuteDeleteItem();
        }
        #endregion //DeleteItemCommand

        #region DuplicateItemCommand
        protected override bool CanDuplicateItem()
        {
            return SelectedLabelSystem != null;
        }
        protected override void ExecuteDuplicateItem()
        {
            LabelSystem duplicatedLabelSystem = base.SelectedLabelSystem.Duplicate() as LabelSystem;
            // The copy's name is made unique against all existing system names before the copy is
            // added and selected.
            duplicatedLabelSystem.LabelSystemName =
                NamingHelper.CreateUniqueName(duplicatedLabelSystem.LabelSystemName,
                                              LabelSystems.Select(s => s.LabelSystemName),
                                              32);
            LabelSystems.Add(duplicatedLabelSystem);
            SelectedLabelSystem = duplicatedLabelSystem;
        }
        #endregion //DuplicateItemCommand

        #region Methods

        private void _ConfigCacheStatusChanged(object sender, ConfigCacheEventArgs e)
        {
            try
            {
                // Only changes that were applied reset the head-label selection.
                if (e.Applied)
                {
                    SelectedLabelIndex = -1;
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so the event source is not interrupted.
                _Logger.Error("_ConfigCacheStatusChanged event handler error.", ex);
            }
        }
        #endregion //ConfigCacheStatusChanged

        #region InitializeCommands
        private void InitializeCommands()
        {
            AddLabelSystemCommand = new Command(() => SelectedLabelSystem != null, ExecuteAddLabelSystem);
        }
        #endregion

        #region AddCommand

        public Command AddLabelSystemCommand { get; private set; }

        public void ExecuteAddLabelSystem()
        {

        }
        #endregion //AddCommand
        private Label[] _selectedLabels;
        private int _selectedLabelIndex;
        public virtual Label SelectedLabel
        {
            get
            {
                // Out-of-range indexes give null. For example, with three head labels an index of
                // 3 or -1 returns null.
                if (HeadLabels == null || HeadLabels.Count <= _selectedLabelIndex || _selectedLabelIndex < 0)
                    return null;

                return HeadLabels[_selectedLabelIndex];
            }
            set
            {
                try
                {
                    // A label that is not in HeadLabels gives -1 from IndexOf, which clears the
                    // selection. If HeadLabels is null, the value is ignored.
                    if (HeadLabels != null)
                        SelectedLabelIndex = HeadLabels.IndexOf(value);
                }
                catch (Exception ex)
                {
                    // Failures are stored in State.Error instead of being thrown to the binding.
                    State.Error = ex;
                }
            }
        }
        public Label[] SelectedLabels
        {
            get
            {
                return _selectedLabels;
            }
            set
            {
                _selectedLabels = value;
                _SendPropertyChanged(nameof(SelectedLabels));
            }
        }
        public int SelectedLabelIndex
        {
            get
            {
                return _selectedLabelIndex;
            }
            set
            {
                // No range check is made here; the SelectedLabel getter handles invalid indexes.
                // Both properties are notified because SelectedLabel is derived from this index.
                _selectedLabelIndex = value;
                _SendPropertyChanged(nameof(SelectedLabelIndex));
                _SendPropertyChanged(nameof(SelectedLabel));
            }
        }
    }
}
