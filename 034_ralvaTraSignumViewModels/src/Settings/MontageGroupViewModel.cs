/*
 * Backs a settings page for label systems, montages and labels by exposing the editable
 * collections of State.ConfigCache and holding four child view models, each of which receives this
 * instance. Nothing is wired to the cache until State raises ConfigLoaded. That handler subscribes
 * to cache status changes and AllLabels edits, then re-populates every label with the cache's
 * series descriptions. The selected label system is the hub: selecting one populates it from
 * AllLabels and attaches handlers that copy labels added to its head or reference lists into
 * AllLabels. NonFENVEZALabels is a lazily built copy whose edits are mirrored back into AllLabels
 * the same way. When the cache reports an applied change, the selection is restored by id and the
 * dependent properties are announced again.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using ralvaTra.Patient.ViewModels;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.ViewModels.Logics;

namespace ralvaTra.Signum.ViewModels.Settings
{

    public class MontageGroupViewModel : SettingsViewModelBase
    {
        #region Ctors

        public MontageGroupViewModel(SignumStateManager state, PatientStateManager patientState)
            : base(state, patientState)
        {
            // Only ConfigLoaded is subscribed here; cache and AllLabels handlers wait for it
            // because the cache may not exist yet.
            State.ConfigLoaded += _ConfigLoaded;

            #region Setup ViewModels

            // Each child gets this instance as its parent, so it can read the shared collections
            // and selection exposed below.
            FENVEZALabelSystemViewModel = new FENVEZALabelSystemViewModel(state, this);
            MontageViewModel = new MontageViewModel(state, patientState, this);
            OtherSensorsViewModel = new OtherSensorsViewModel(state, this);
            FENVEZAReferencesViewModel = new FENVEZAReferencesViewModel(state, this);

            // The list holds the same four instances as the properties; Dispose clears it after
            // disposing them through the properties.
            _viewModels = new List<LabelViewModelBase>();
            _viewModels.Add(FENVEZALabelSystemViewModel);
            _viewModels.Add(MontageViewModel);
            _viewModels.Add(OtherSensorsViewModel);
            _viewModels.Add(FENVEZAReferencesViewModel);
            #endregion
        }
        #endregion

        #region Fields
        List<LabelViewModelBase> _viewModels;
        /// <summary>
        /// Lazily built snapshot behind NonFENVEZALabels; setting it to null forces a rebuild on
        /// the next read.
        /// </summary>
        private ObservableCollection<Label> _otherLabels;
        Label _commonReference;
        /// <summary>
        /// Backing field for SelectedLabelSystem; _SetSelectedLabelSystem is the only code that
        /// assigns it, so handlers are attached only to the system stored here.
        /// </summary>
        LabelSystem _selectedLabelSystem;
        /// <summary>
        /// Extra labels merged into MontageLabels; null means MontageLabels is just the selected
        /// system's FENVEZALabels.
        /// </summary>
        IEnumerable<Label> _montageLabels;
        #endregion

        #region Properties
        public override void Dispose()
        {
            State.ConfigLoaded -= _ConfigLoaded;
            // The cache handlers were attached only once ConfigLoaded fired, which needs a cache,
            // so they are detached only when a cache exists.
            if (State.ConfigCache != null)
            {
                State.ConfigCache.ConfigCacheStatusChanged -= _ConfigCacheStatusChanged;
                AllLabels.CollectionChanged -= _AllLabelsCollectionChanged;
            }
            base.Dispose();

            // The children are disposed after the base class and then released, so any property
            // read after Dispose sees null children.
            FENVEZALabelSystemViewModel.Dispose();
            MontageViewModel.Dispose();
            OtherSensorsViewModel.Dispose();
            FENVEZAReferencesViewModel.Dispose();
            _viewModels.Clear();

            FENVEZALabelSystemViewModel = null;
            MontageViewModel = null;
            FENVEZAReferencesViewModel = null;
            OtherSensorsViewModel = null;
            _viewModels = null;
        }

        public FENVEZALabelSystemViewModel FENVEZALabelSystemViewModel { get; private set; }

        public MontageViewModel MontageViewModel { get; private set; }

        public OtherSensorsViewModel OtherSensorsViewModel { get; private set; }

        public FENVEZAReferencesViewModel FENVEZAReferencesViewModel { get; private set; }

        /// <summary>
        /// The setter raises the notification on every assignment, even when the same label is
        /// assigned again.
        /// </summary>
        public Label CommonReference
        {
            get { return _commonReference; }
            set
            {
                _commonReference = value;
                _SendPropertyChanged("CommonReference");
            }
        }

        public override void OnSettingsEditorClosing()
        {
            // Forwards the closing signal to all four children before the base class handles it.
            OtherSensorsViewModel.OnSettingsEditorClosing();
            FENVEZALabelSystemViewModel.OnSettingsEditorClosing();
            MontageViewModel.OnSettingsEditorClosing();
            FENVEZAReferencesViewModel.OnSettingsEditorClosing();
            base.OnSettingsEditorClosing();
        }

        protected override void _PerspectiveUpdated(object sender, PerspectiveUpdatedEventArgs e)
        {
            try
            {
                // Matches the perspective's label system by id. If none matches, the first system
                // is taken; if the collection is empty, the setter ignores the null and the
                // selection stays as it was.
                SelectedLabelSystem = LabelSystems.FirstOrDefault(x => x.LabelSystemId == e.UpdatedPerspective.LabelSystemId);

                if (SelectedLabelSystem == null)
                {
                    SelectedLabelSystem = LabelSystems.FirstOrDefault();
                }
            }
            catch { }
        }
        #endregion

        #region Methods
        private void _ConfigLoaded()
        {
            // Removing before adding keeps exactly one subscription when ConfigLoaded fires more
            // than once.
            State.ConfigCache.ConfigCacheStatusChanged -= _ConfigCacheStatusChanged;
            State.ConfigCache.ConfigCacheStatusChanged += _ConfigCacheStatusChanged;
            AllLabels.CollectionChanged -= _AllLabelsCollectionChanged;
            AllLabels.CollectionChanged += _AllLabelsCollectionChanged;

            RefreshUI();
        }

        public void SendKickMe()
        {
            // Raises a notification under the name KickMeHard and does nothing else; only
            // listeners watching that name react.
            _SendPropertyChanged("KickMeHard");
        }


        void RefreshUI()
        {
            // The series descriptions are copied to an array once, so every label is populated
            // from the same snapshot.
            var cache_sd = State.ConfigCache.SeriesDescriptions.ToArray();
            foreach (var lab in AllLabels)
            {
                lab.Populate(cache_sd);
            }

            _SendPropertyChanged("LabelSystems");
            _SendPropertyChanged("AllLabels");
            _SendPropertyChanged("NonFENVEZALabels");
            _SendPropertyChanged("Montages");
        }

        void _ConfigCacheStatusChanged(object sender, ConfigCacheEventArgs e)
        {
            try
            {
                // Status changes that are not applied are ignored.
                if (e.Applied)
                {
                    if (SelectedLabelSystem == null)
                    {
                        // With nothing selected there is nothing to restore, and NonFENVEZALabels
                        // keeps its current list.
                        return;
                    }

                    // The id is kept rather than the object because the applied cache may hold new
                    // LabelSystem instances.
                    Guid currentLabelSystem = SelectedLabelSystem.LabelSystemId;

                    // Dropping the cached list makes the next NonFENVEZALabels read rebuild it from
                    // the applied cache. The notification straight after triggers that read.
                    _otherLabels = null;
                    _SendPropertyChanged("NonFENVEZALabels");

                    // The same id is searched for first so the user's selection survives the
                    // apply. Otherwise the first system is chosen; First throws on an empty
                    // collection, and the catch below logs that.
                    LabelSystem sameLabelSystem = LabelSystems.FirstOrDefault((LabelSystem l) => l.LabelSystemId == currentLabelSystem);

                    if (sameLabelSystem != null)
                    {
                        // The setter skips the call when this is the very instance already
                        // selected, so the system is re-populated only when the cache supplied a
                        // new object.
                        SelectedLabelSystem = sameLabelSystem;
                    }
                    else
                    {
                        SelectedLabelSystem = LabelSystems.First();
                    }
                    _SendPropertyChanged("AllLabels");
                    _SendPropertyChanged("Montages");
                }
            }
            catch (Exception error)
            {
                _Logger.Error(@"_ConfigCacheStatusChanged event handler error.", error);
            }
        }



        /// <summary>
        /// Returns null instead of an empty collection when no cache is loaded.
        /// </summary>
        public ObservableCollection<Montage> Montages
        {
            get
            {
                if (State.ConfigCache == null)
                {
                    return null;
                }
                return State.ConfigCache.MontagesEditable;
            }
        }

        public CacheItemsCollection<LabelSystem> LabelSystems
        {
            get
            {
                if (State != null && State.ConfigCache != null)
                {
                    return State.ConfigCache.LabelSystemsEditable;
                }
                return null;
            }
        }

        public LabelSystem SelectedLabelSystem
        {
            get { return _selectedLabelSystem; }
            set
            {
                // A null value is ignored, so the selection cannot be cleared through this setter
                // once it is set.
                if (value == null || value == _selectedLabelSystem)
                {
                    return;
                }
                _SetSelectedLabelSystem(value);
            }
        }

        private void _SetSelectedLabelSystem(LabelSystem value)
        {
            // Handlers come off the old system first, so later edits to its lists no longer reach
            // AllLabels.
            if (_selectedLabelSystem != null)
            {
                _selectedLabelSystem.FENVEZALabels.CollectionChanged -= _SystemLabelsCollectionChanged;
                _selectedLabelSystem.ReferenceLabels.CollectionChanged -= _ReferencesCollectionChanged;
            }
            _selectedLabelSystem = value;
            // Populate runs before the handlers are attached, so any changes it makes to FENVEZALabels
            // or ReferenceLabels do not reach _SystemLabelsCollectionChanged or
            // _ReferencesCollectionChanged.
            _selectedLabelSystem.Populate(AllLabels);
            _selectedLabelSystem.FENVEZALabels.CollectionChanged += _SystemLabelsCollectionChanged;
            _selectedLabelSystem.ReferenceLabels.CollectionChanged += _ReferencesCollectionChanged;

            // HeadLabels, MontageLabels, References and the name list all derive from the
            // selection, so each one is announced again.
            _SendPropertyChanged("SelectedLabelSystem");
            _SendPropertyChanged("HeadLabels");
            _SendPropertyChanged("MontageLabels");
            _SendPropertyChanged("References");
            _SendPropertyChanged("AllLabelNamesForSelectedSystem");
        }

        public IEnumerable<Label> MontageLabels
        {
            get
            {
                if (SelectedLabelSystem == null)
                {
                    // With no selection, an empty array is returned rather than null, so bindings
                    // can enumerate it safely.
                    return new Label[] { };
                }

                if (_montageLabels != null)
                {
                    // Union compares by reference, so two distinct Label objects that the comparer
                    // treats as equal both get through it; Distinct then collapses them. For
                    // example, FENVEZALabels {Fp1} with montage labels {Fp1 (another instance), O2}
                    // gives {Fp1, O2}, keeping the FENVEZALabels instance because it comes first.
                    return SelectedLabelSystem.FENVEZALabels.Union(_montageLabels).Distinct(LabelsEqualityComparar.Current);
                }

                return SelectedLabelSystem.FENVEZALabels;
            }
            set
            {
                // The setter stores the sequence as given and does not copy it, so the merge in
                // the getter reads whatever the sequence holds at that time.
                _montageLabels = value;
                _SendPropertyChanged("MontageLabels");
            }
        }

        public ObservableCollection<Label> HeadLabels
        {
            get
            {
                if (SelectedLabelSystem == null)
                {
                    return null;
                }
                return SelectedLabelSystem.FENVEZALabels;
            }
        }

        public ObservableCollection<Label> References
        {
            get
            {
                return SelectedLabelSystem != null ? SelectedLabelSystem.ReferenceLabels : null;
            }
        }

        public IEnumerable<Label> AllReferences
        {
            get
            {
                // Systems whose ReferenceLabels is still null are populated first, because
                // SelectMany throws when an inner sequence is null.
                foreach (var item in LabelSystems.Where(l => l.ReferenceLabels == null))
                {
                    item.Populate(AllLabels);
                }

                // The result is a deferred query, so it reflects the reference lists as they are
                // when it is enumerated.
                return LabelSystems.SelectMany(s => s.ReferenceLabels);
            }
        }

        public CacheItemsCollection<Label> AllLabels
        {
            get
            {
                if (State != null && State.ConfigCache != null)
                {
                    return State.ConfigCache.LabelsEditable;
                }
                return null;
            }
        }

        public IEnumerable<Label> FENVEZALabels
        {
            get
            {
                if (State == null || State.ConfigCache == null)
                {
                    // With no cache, a new empty collection is returned on each read.
                    return new ObservableCollection<Label>();
                }
                // The filter is a deferred query over AllLabels, re-run on each enumeration. It
                // tests equality with SeriesDescriptions.FENVEZA, whereas NonFENVEZALabels uses
                // SeriesDescriptions.IsFENVEZA.
                return AllLabels.Where(l => l.SeriesDescriptionId == SeriesDescriptions.FENVEZA);
            }
        }

        public ObservableCollection<Label> NonFENVEZALabels
        {
            get
            {
                if (_otherLabels == null && State.ConfigCache != null)
                {
                    // The copy is taken once; labels added to AllLabels later appear here only
                    // after _otherLabels is reset, which happens when an applied cache change
                    // arrives.
                    _otherLabels = new ObservableCollection<Label>(State.ConfigCache.LabelsEditable.Where(x => !SeriesDescriptions.IsFENVEZA(x.SeriesDescriptionId)));
                    // Edits made to this copy are pushed into AllLabels by the handler. Additions
                    // to AllLabels do not flow back here, so the two handlers do not call each
                    // other in a loop.
                    _otherLabels.CollectionChanged += _OtherLabelsCollectionChanged;
                }
                return _otherLabels;
            }
        }

        void _AllLabelsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            try
            {
                switch (e.Action)
                {
                    // Removals need no work. Replace, Move and Reset actions are not handled
                    // either.
                    case NotifyCollectionChangedAction.Remove:
                        break;

                    case NotifyCollectionChangedAction.Add:
                        // New labels get the same series-description population that RefreshUI
                        // gives existing ones.
                        SeriesDescription[] cache_sd = State.ConfigCache.SeriesDescriptions.ToArray();
                        foreach (Label lab in e.NewItems)
                        {
                            lab.Populate(cache_sd);
                        }
                        break;
                }
            }
            catch (Exception error)
            {
                // Errors are handed to State rather than rethrown, so the collection change that
                // raised the event still completes.
                State.Error = error;
            }
        }

        void _SystemLabelsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            try
            {
                // A helper is created for each event and disposed when the switch ends.
                using (SeriesDescriptionHelper helper = new SeriesDescriptionHelper(State))
                {
                    switch (e.Action)
                    {
                        case NotifyCollectionChangedAction.Add:
                            // If we have new created labels in heads mapper then they should be added in parent viewmodels
                            // AllLabels collection

                            foreach (Label item in e.NewItems)
                            {
                                // Names are checked so that a label whose name already exists in
                                // AllLabels is neither added again nor given the FENVEZA description.
                                // The name-list notification is still sent for every new item.
                                if (!AllLabels.Select(l => l.Name).Contains(item.Name))
                                {
                                    // For example, if AllLabels already has a label named "Fp1",
                                    // adding another "Fp1" to the head list leaves AllLabels
                                    // unchanged and keeps that item's own description.
                                    item.Description = helper.FENVEZASeriesDescription;
                                    AllLabels.Add(item);
                                }
                                _SendPropertyChanged("AllLabelNamesForSelectedSystem");
                            }
                            break;

                        case NotifyCollectionChangedAction.Replace:
                            // A replaced head label only triggers the HeadLabels notification.
                            // Removals from the head list are not handled, so removed labels stay
                            // in AllLabels.
                            _SendPropertyChanged("HeadLabels");
                            break;
                    }
                }
            }
            catch (Exception error)
            {
                State.Error = error;
            }
        }

        void _ReferencesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            try
            {
                switch (e.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                        // If we have new created labels in heads mapper then they should be added in parent viewmodels
                        // AllLabels collection
                        foreach (Label item in e.NewItems)
                        {
                            // Unlike FENVEZA labels, references are added without a name check.
                            AllLabels.Add(item);
                        }
                        _SendPropertyChanged("AllLabelNamesForSelectedSystem");
                        break;

                    case NotifyCollectionChangedAction.Remove:
                        foreach (Label item in e.OldItems)
                        {
                            // The same instance that left the reference list is removed from
                            // AllLabels.
                            AllLabels.Remove(item);
                        }
                        _SendPropertyChanged("AllLabelNamesForSelectedSystem");
                        break;
                }
            }
            catch (Exception error)
            {
                State.Error = error;
            }
        }

        void _OtherLabelsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            try
            {
                switch (e.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                        // If we have new created labels in heads mapper then they should be added in parent viewmodels
                        // AllLabels collection
                        foreach (Label item in e.NewItems)
                        {
                            // New items are added to AllLabels without a name check, like
                            // references.
                            AllLabels.Add(item);
                        }
                        _SendPropertyChanged("AllLabelNamesForSelectedSystem");
                        break;

                    case NotifyCollectionChangedAction.Remove:
                        foreach (Label item in e.OldItems)
                        {
                            // Items removed from the NonFENVEZALabels copy are removed from
                            // AllLabels by instance.
                            AllLabels.Remove(item);
                        }
                        _SendPropertyChanged("AllLabelNamesForSelectedSystem");
                        break;
                }
            }
            catch (Exception error)
            {
                // As in the other collection handlers, errors are stored on State and not
                // rethrown.
                State.Error = error;
            }
        }
        #endregion
    }
}
