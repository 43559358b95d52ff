/*
 * Edits the photic programs in the state's config cache, together with the ordered items of
 * whichever program is selected. After the state raises ConfigLoaded, a sorted collection view
 * over the cached programs is built. Its current-item changes set EditingPhoticProgram and point a
 * second view, sorted by SequenceOrder, at that program's Items. Name edits made through the
 * view's config items are copied onto the matching editable program. When the cache reports
 * changes applied, the view is refreshed and the previous selection is found again by id. Add,
 * duplicate and delete change the cache's editable collection and then resync the view, while a
 * nested actions view model handles the selected program's items.
 */
using ralvaTra.Signum.Data;
using ralvaTra.Signum.ViewModels.Logics;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using Toolbox.Utils;
using Toolbox.Utils.UITools;
using Toolbox.Utils.Interfaces;

namespace ralvaTra.Signum.ViewModels.Settings
{
    public class EditPhoticProgramsViewModel : ItemActionsViewModelBase
    {
        #region constructor
        public EditPhoticProgramsViewModel(SignumStateManager state) : base(state)
        {
            // Passing this as parent lets the item commands read and change EditingPhoticProgram
            // and EditingPhoticProgramItem on this instance.
            PhoticProgramItemsActionsViewModel = new PhoticProgramItemsActionsViewModel(State, this);
            // Both views are built only once config has loaded, because they read
            // State.ConfigCache. Until then PhoticProgramsView and
            // PhoticProgramItemsCollectionViewSource stay null.
            State.ConfigLoaded += new Action(_ConfigLoaded);
        }

        private void _ConfigLoaded()
        {
            // The views are created through the dispatcher. The items view is created before the
            // manual handler call, because that handler assigns its Source.
            _DispatcherInvoke(() =>
            {
                PhoticProgramsView = new ConfigCollectionViewSource(
                    NamingHelper.GetNameOfProperty<PhoticProgram>(p => p.Name),
                    null,
                    _PhoticProgramsView_CurrentChanged,
                    typeof(PhoticProgram),
                    State.ConfigCache,
                    true,
                    false);

                //listen for individual editing (ConfigItem.Name property will be changed directly)
                ((ralvaTra.Signum.ViewModels.Logics.ConfigItemsObservableCollection)PhoticProgramsView.Source).ConfigItemPropertyChanged += _OnPhoticProgramConfigItemPropertyChanged;

                //copy of the program items underlying the PhoticProgram currently visible in the PhoticProgramsView
                PhoticProgramItemsCollectionViewSource = UITools.CreateSortedViewSource(NamingHelper.GetNameOfProperty<PhoticProgramItem>(p => p.SequenceOrder));

                // Runs the current-item handler once by hand, so that EditingPhoticProgram and the
                // items view match the view's initial selection without waiting for a user
                // selection change.
                _PhoticProgramsView_CurrentChanged(null, null);

            });

            // This is subscribed only after the views exist, and Dispose detaches it together with
            // ConfigLoaded.
            State.ConfigCache.ConfigCacheStatusChanged +=
                new EventHandler<ConfigCacheEventArgs>(_ConfigCacheStatusChanged);
        }

        public override void Dispose()
        {
            State.ConfigLoaded -= _ConfigLoaded;
            // The cache is checked for null before detaching from it.
            if (State.ConfigCache != null)
            {
                State.ConfigCache.ConfigCacheStatusChanged -= _ConfigCacheStatusChanged;
            }
            base.Dispose();
        }


        //must be in GUI thread
        private void _ConfigCacheStatusChanged(object sender, ConfigCacheEventArgs e)
        {
            try
            {
                // Only applied changes trigger a refresh; any other status is ignored. The
                // selection is captured before UpdateFrom replaces the view's data and is then
                // matched back by id to the editable program. If the old item no longer exists,
                // EditingPhoticProgram and the items Source become null.
                if (e.Applied)
                {
                    //external editing -> refresh cache
                    _DispatcherInvoke(() =>
                    {
                        //remember current item
                        ConfigItem curItem = PhoticProgramsView.GetCurrentItem();

                        //refresh controls' data
                        PhoticProgramsView.UpdateFrom(State.ConfigCache.PhoticProgramsEditable, false, false, false);

                        //find previous item
                        EditingPhoticProgram = State.ConfigCache.PhoticProgramsEditable.FirstOrDefault(p => p.PhoticProgramId == curItem?.Id);

                        //copy of the program items underlying the PhoticProgram currently visible in the PhoticProgramsView
                        PhoticProgramItemsCollectionViewSource.Source = EditingPhoticProgram?.Items;
                    });
                }
            }
            catch (Exception e1)
            {
                // Exceptions from the refresh are logged and not rethrown to the code raising the
                // event.
                _Logger.Error("_ConfigCacheStatusChanged event handler error.", e1);
            }
        }
        #endregion

        #region programs view
        public ConfigCollectionViewSource PhoticProgramsView { get; private set; }

        /// <summary>
        /// Links the view's ConfigItem to the editable program by comparing Id with
        /// PhoticProgramId. With no current item, the lookup compares against a null id. The items
        /// view always follows EditingPhoticProgram, including null.
        /// </summary>
        private void _PhoticProgramsView_CurrentChanged(object sender, EventArgs e)
        {
            // relation to the view
            var curItem = PhoticProgramsView.GetCurrentItem();
            PhoticProgram matchingPhoticProgram = State.ConfigCache.PhoticProgramsEditable.FirstOrDefault(p => p.PhoticProgramId == curItem?.Id);

            EditingPhoticProgram = matchingPhoticProgram;

            //copy of the program items underlying the PhoticProgram currently visible in the PhoticProgramsView
            PhoticProgramItemsCollectionViewSource.Source = EditingPhoticProgram?.Items;
        }

        /// <summary>
        /// Only Name changes are propagated, because the view works on ConfigItem entries and not
        /// on the PhoticProgram objects themselves. A program with no matching id is left alone.
        /// </summary>
        private void _OnPhoticProgramConfigItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            ConfigItem p = sender as ConfigItem;
            if (p == null || e.PropertyName != NamingHelper.GetNameOfProperty<ConfigItem>(d => d.Name))
                return;

            var patchedProgram = State.ConfigCache.PhoticProgramsEditable.FirstOrDefault(o => o.PhoticProgramId == p.Id);
            if (patchedProgram != null)
                patchedProgram.Name = p.Name;
        }

        public CollectionViewSource PhoticProgramItemsCollectionViewSource { get; private set; }

        public PhoticProgramItemsActionsViewModel PhoticProgramItemsActionsViewModel { get; set; }

        #endregion

        /// <summary>
        /// Returns the cache's own collection, so changes made through it act directly on the
        /// cache.
        /// </summary>
        public ObservableCollection<PhoticProgram> PhoticPrograms => State.ConfigCache.PhoticProgramsEditable;
        #region properties - Editing*

        private PhoticProgram _editingPhoticProgram;
        /// <summary>
        /// The setter raises PropertyChanged on every assignment, even when the value is unchanged.
        /// </summary>
        public PhoticProgram EditingPhoticProgram
        {
            get { return _editingPhoticProgram; }
            set
            {
                _editingPhoticProgram = value;
                _SendPropertyChanged(nameof(EditingPhoticProgram));
            }
        }

        private PhoticProgramItem _editingPhoticProgramItem;

        public PhoticProgramItem EditingPhoticProgramItem
        {
            get { return _editingPhoticProgramItem; }
            set
            {
                _editingPhoticProgramItem = value;
                _SendPropertyChanged(nameof(EditingPhoticProgramItem));
            }
        }
        #endregion

        #region ItemActionBase interface
        /// <summary>
        /// Requires EditingPhoticProgram to be set. Otherwise the resulting exception is caught and
        /// stored in State.Error. After the removal, SequenceOrder is renumbered from 0 in
        /// collection order. For example, items 0,1,2,3 with item 1 removed become 0,1,2.
        /// </summary>
        public void ExecuteDeleteSelectedPhoticProgramItem()
        {
            try
            {
                EditingPhoticProgram.Items.Remove(EditingPhoticProgramItem);

                //change order
                int order = 0;
                foreach (PhoticProgramItem item in EditingPhoticProgram.Items)
                    item.SequenceOrder = order++;

                //clear
                EditingPhoticProgramItem = null;
            }
            catch (Exception e1)
            {
                State.Error = e1;
            }
        }

        protected override bool CanDeleteItem()
        {
            return EditingPhoticProgram != null;
        }

        /// <summary>
        /// The program is kept in a local because moving the current item can reach the
        /// current-changed handler, which replaces EditingPhoticProgram. The move happens before
        /// the removal so that a neighbouring program is selected instead of the deleted one.
        /// </summary>
        protected override void ExecuteDeleteItem()
        {
            _DispatcherInvoke(() =>
            {
                // remember
                PhoticProgram editingPhoticProgramCopy = EditingPhoticProgram;

                // set some other current item
                PhoticProgramsView.MoveCurrentToNextOrPrev(false);

                //remove from collection
                State.ConfigCache.PhoticProgramsEditable.Remove(editingPhoticProgramCopy);

                // sync view source with collection
                PhoticProgramsView.UpdateFrom(State.ConfigCache.PhoticProgramsEditable, false, false, true);
            });
        }

        /// <summary>
        /// Deletion is refused when any perspective references the program's id. Only when a
        /// message box service is available does the user see the names of those perspectives.
        /// Otherwise the call returns silently, and only unused programs reach the base delete
        /// path.
        /// </summary>
        protected override void _ExecuteDeleteItem()
        {
            var usedByPerspective = State.ConfigCache.PerspectivesEditable.Where(p => p?.PhoticProgramId == EditingPhoticProgram?.PhoticProgramId).ToList();
            if (usedByPerspective.Count > 0)
            {
                var msg = Toolbox.Utils.ServiceContainer.Current.GetService<IMessageBoxService>();
                if (msg != null)
                {
                    string txt = _LoadString("PhoticProgramIsUsedByPerspectivesString");
                    string allPerspectives = UITools.GetQuotedList(usedByPerspective.Select(p => p.Name).ToArray());
                    // The format string receives the program name as its first argument and the
                    // quoted list of perspective names as its second.
                    txt = string.Format(txt, EditingPhoticProgram.Name, allPerspectives);
                    msg.ShowErrorMessage(_LoadString("ErrorString"), txt);
                }
                return;
            }

            base._ExecuteDeleteItem();
        }

        protected override bool CanAddItem()
        {
            return true;
        }
        /// <summary>
        /// The new program is named from "Untitled", made unique against the existing names. It is
        /// set as EditingPhoticProgram before being added. The item assigned to
        /// EditingPhoticProgramItem is not added to the program's Items. After UpdateFrom puts the
        /// new program into the view, it is selected by id. Errors are stored in State.Error.
        /// </summary>
        protected override void ExecuteAddItem()
        {
            try
            {
                _DispatcherInvoke(() =>
                {
                //add to cache with a new name - it will appear
                //also inside the PhoticProgramsView and should be selected
                PhoticProgram newItem = new PhoticProgram(NamingHelper.CreateUniqueName("Untitled", State.ConfigCache.PhoticProgramsEditable.Select(m => m.Name), 32));
                    newItem.SubscribeToChange();
                    EditingPhoticProgram = newItem;
                    EditingPhoticProgramItem = new PhoticProgramItem(0, 0, 0, 7);

                    State.ConfigCache.PhoticProgramsEditable.Add(EditingPhoticProgram);

                    PhoticProgramsView.UpdateFrom(State.ConfigCache.PhoticProgramsEditable, false, false, true);
                    PhoticProgramsView.MoveCurrentTo(EditingPhoticProgram.PhoticProgramId, false);
                });
            }
            catch (Exception e1)
            {
                State.Error = e1;
            }
        }

        protected override bool CanDuplicateItem()
        {
            return CanDeleteItem();
        }

        /// <summary>
        /// Entry points for PhoticProgramActionsViewModel's add and duplicate commands.
        /// </summary>
        public void ExecuteNewPhoticProgram()
        {
            ExecuteAddItem();
        }

        public void DuplicatePhoticProgram()
        {
            ExecuteDuplicateItem();
        }

        /// <summary>
        /// The clone gets a fresh UniqueId and a name made unique against the existing names, then
        /// it is added, synced into the view and selected. If Clone does not return a
        /// PhoticProgram, nothing is added.
        /// </summary>
        protected override void ExecuteDuplicateItem()
        {
            if (EditingPhoticProgram != null)
            {
                _DispatcherInvoke(() =>
                {
                    //clone left-hand side item
                    var clone = EditingPhoticProgram.Clone() as PhoticProgram;

                    if (clone != null)
                    {
                        clone.UniqueId = Guid.NewGuid().ToString();
                        clone.Name = NamingHelper.CreateUniqueName(clone.Name, State.ConfigCache.PhoticProgramsEditable.Select(m => m.Name), 32);

                        State.ConfigCache.PhoticProgramsEditable.Add(clone);
                        PhoticProgramsView.UpdateFrom(State.ConfigCache.PhoticProgramsEditable, false, false, true);
                        PhoticProgramsView.MoveCurrentTo(clone.PhoticProgramId, false);
                    }
                });
            }
        }
        #endregion
    }
}
