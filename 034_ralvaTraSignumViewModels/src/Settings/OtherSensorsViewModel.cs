/*
 * Manages the settings list of sensor labels that are not FENVEZA. Once the config loads, a
 * name-sorted view over the editable labels is built on the dispatcher; its filter hides FENVEZA,
 * event-trigger and sample-info labels. Adding moves the pending new label into NonFENVEZALabels,
 * makes it the view's current item and starts a fresh pending label. Adding and deleting both
 * recompute every label's IsInMontage flag and raise the available-labels notification. Deletion
 * is allowed only for a current item that is not predefined and whose name no montage trace
 * combination uses. The indexer requires a description for the new label, and Add is enabled only
 * while Error is blank.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Toolbox.Utils;
using Toolbox.Utils.UITools;
using Toolbox.Utils.Interfaces;
using System.Windows.Data;
using ralvaTra.Signum.Data;
using ralvaTra.Patient.Data;
using System.Windows;
using log4net;

namespace ralvaTra.Signum.ViewModels.Settings
{
    /// <summary>
    /// Settings view model for non-FENVEZA sensor labels. The list shows only labels that are neither
    /// FENVEZA nor event-trigger or sample-info series, and a label can be deleted only while no
    /// montage references it by name.
    /// </summary>
    public class OtherSensorsViewModel : SensorsViewModelBase
    {
        /// <summary>
        /// Ensures the first montage-usage scan runs once, lazily, in CanDeleteItem. After that the
        /// flags are refreshed by add, delete and applied config changes.
        /// </summary>
        private bool _setLabels = false;
        private SeriesDescription _newLabelDescription;
        #region Constructors

        public OtherSensorsViewModel(SignumStateManager state, MontageGroupViewModel groupVm)
            : base(state, groupVm)
        {
            State.ConfigLoaded += new Action(_ConfigLoaded);
            // Loaded once here into the base-class field that holds the message for names reserved
            // by FENVEZA electrodes.
            _unavailableMessage = _LoadString("LabelNameAlreadyInUseForFENVEZAElectrodeMessage");
        }

        private void _ConfigLoaded()
        {
            // The CollectionViewSource is a WPF dispatcher object, so it is created through the
            // dispatcher.
            _DispatcherInvoke(() =>
            {
                OtherSensorsViewSource = UITools.CreateSortedViewSource("Name", _FilterNonFENVEZALabels, State.ConfigCache.LabelsEditable, null);
            });
        }

        public override void Dispose()
        {
            State.ConfigLoaded -= _ConfigLoaded;
            base.Dispose();
        }
        #endregion //Constructors

        #region ConfigCacheStatusChanged
        protected override void _ConfigCacheStatusChanged(object sender, ConfigCacheEventArgs e)
        {
            if (e.Applied)
            {
                // Montage flags are refreshed before the view is refreshed, so the delete checks
                // see the applied config.
                _UpdateCanDeleteLabels();
                _DispatcherInvoke(() =>
                {
                    // Refresh re-runs the filter over the updated label collection.
                    OtherSensorsViewSource.View.Refresh();
                });
            }
            // The base handler runs after this class's updates.
            base._ConfigCacheStatusChanged(sender, e);
        }
        #endregion //ConfigCacheStatusChanged

        #region OtherSensorsViewSource
        public CollectionViewSource OtherSensorsViewSource { get; private set; }

        /// <summary>
        /// Event-trigger and sample-info series are rejected first, because IsFENVEZA alone would not
        /// exclude them. Everything else is accepted only when it is not FENVEZA.
        /// </summary>
        private void _FilterNonFENVEZALabels(object sender, FilterEventArgs e)
        {
            // The filter assumes that every item in the source is a Label.
            Label label = e.Item as Label;

            if ((label.SeriesDescriptionId.Equals(ralvaTra.Signum.Data.SeriesDescriptions.EventTrigger) ||
                label.SeriesDescriptionId.Equals(ralvaTra.Signum.Data.SeriesDescriptions.SampleInfo)))
            {
                e.Accepted = false;
                return;
            }

            // Any series that is not FENVEZA is accepted at this point.
            e.Accepted = ralvaTra.Signum.Data.SeriesDescriptions.IsFENVEZA(label.SeriesDescriptionId) ? false : true;
        }
        #endregion //OtherSensorsViewSource

        #region AddItemCommand
        protected override bool CanAddItem()
        {
            // Whitespace counts as no error. With no validation messages, Error is an empty string
            // and Add is enabled.
            return string.IsNullOrWhiteSpace(Error);
        }
        protected override void ExecuteAddItem()
        {
            NonFENVEZALabels.Add(_newLabel);
            _DispatcherInvoke(() => { OtherSensorsViewSource.View.MoveCurrentTo(_newLabel); });
            // A fresh pending label replaces the one just added, so the next add starts with empty
            // inputs.
            _CreateNewLabel();
            _UpdateCanDeleteLabels();    //Updates all labels that are used by montages.
            _NotifyAvailableLabelsChanged();
        }
        protected override void _CreateNewLabel()
        {
            base._CreateNewLabel();
            // Going through the property setter also clears the description on the fresh pending
            // label.
            NewLabelDescription = null;
        }
        protected override void _NotifyNewLabel()
        {
            base._NotifyNewLabel();
            // The description notification is added to the base notifications, so the picker shows
            // the reset.
            _SendPropertyChanged(nameof(NewLabelDescription));
        }
        #endregion //AddItemCommand

        #region DeleteItemCommand
        protected override bool CanDeleteItem()
        {
            if (State == null)
                return false;

            if (!_setLabels)
            {
                _UpdateCanDeleteLabels();
                _setLabels = true;
            }

            // The view's current item is the selection. It must not be predefined and not used by
            // any montage.
            Label selectedLabel = OtherSensorsViewSource.View.CurrentItem as Label;
            return selectedLabel != null && !Labels.IsPredefined(selectedLabel) && !selectedLabel.IsInMontage;
        }

        /// <summary>
        /// Matching is by label name only. Every editable label, FENVEZA ones included, gets its
        /// IsInMontage flag set from the names used across all montage trace combinations.
        /// </summary>
        private void _UpdateCanDeleteLabels()
        {
            // The collections are copied with ToList before they are iterated.
            List<string> labelsInMontages = new List<string>();
            foreach (Montage montage in State.ConfigCache.MontagesEditable.ToList())
            {
                foreach (MontageTrace montageTrace in montage.Traces.ToList())
                {
                    foreach (TraceCombination tc in montageTrace.Combinations.ToList())
                    {
                        labelsInMontages.Add(tc.LabelName);
                    }
                }
            }

            for (int i = 0; i < State.ConfigCache.LabelsEditable.Count(); i++)
            {
                Label label = State.ConfigCache.LabelsEditable[i];
                // Labels are matched by name only. A combination named "X1" marks every editable
                // label called "X1", whatever its series.
                label.IsInMontage = labelsInMontages.Contains(label.Name);
            }
        }

        protected override void ExecuteDeleteItem()
        {
            Label label = OtherSensorsViewSource.View.CurrentItem as Label;
            // The current item is removed from NonFENVEZALabels, and then the montage flags are
            // recomputed.
            NonFENVEZALabels.Remove(label);
            _UpdateCanDeleteLabels();    //Updates all labels that are used by montages.
            _NotifyAvailableLabelsChanged();
        }
        #endregion //DeleteItemCommand

        #region Properties

        public SeriesDescription[] SeriesDescriptions
        {
            get
            {
                // Without a loaded cache the picker gets an empty list.
                if (State.ConfigCache == null)
                    return new SeriesDescription[0];

                // FENVEZA series are excluded, as are series whose HiddenFromUI is true; a false
                // or null value keeps the series. The result is sorted by name.
                return State.ConfigCache.SeriesDescriptions
                                .Where(d => !ralvaTra.Signum.Data.SeriesDescriptions.IsFENVEZA(d.SeriesDescriptionId)
                                         && (d.HiddenFromUI != true))
                                .OrderBy(d => d.Name)
                                .ToArray();
            }
        }
        public SeriesDescription NewLabelDescription
        {
            get
            {
                return _newLabelDescription;
            }
            set
            {
                _newLabelDescription = value;
                _SendPropertyChanged(nameof(NewLabelDescription));

                // The choice is also written to the pending label. If its name is still null, the
                // name becomes an empty string and NewLabelName is notified so bindings refresh.
                _newLabel.Description = value;
                if ((_newLabel.Description != null) && (_newLabel.Name == null))
                {
                    _newLabel.Name = string.Empty;
                    _SendPropertyChanged(nameof(NewLabelName));
                }
            }
        }

        /// <summary>
        /// The -1 values place non-FENVEZA labels off the head layout, and the base default description
        /// is not used here.
        /// </summary>
        protected override double _NewLabelAzimuth => -1;

        protected override double _NewLabelLongitude => -1;

        protected override SeriesDescription _NewLabelDescription => null;

        public override IEnumerable<Label> ExistingLabels
        {
            get
            {
                // Returns a copied list, so callers enumerate a snapshot.
                return NonFENVEZALabels.ToList<Label>();
            }
        }
        public override IEnumerable<Label> UnAvailableLabels
        {
            get
            {
                // Returns an empty set until AllLabels is available.
                if (AllLabels == null)
                    return new Label[0];

                return
                    AllLabels
                    .Where(l => ralvaTra.Signum.Data.SeriesDescriptions.IsFENVEZA(l.SeriesDescriptionId))
                    .ToList<Label>();
            }
        }
        /// <summary>
        /// Offers non-FENVEZA labels whose names are not yet in the existing set. Duplicates by name
        /// are filtered out even when the series differs.
        /// </summary>
        public override IEnumerable<Label> AvailableLabels
        {
            get
            {
                if (AllLabels == null)
                    return new Label[0];

                // ExistingLabels is read again for each candidate, so every check compares against
                // a fresh copy of NonFENVEZALabels.
                return
                    AllLabels
                    .Where(l => (!ExistingLabels.Select(s => s.Name)
                                        .Contains(l.Name))
                                 && (!ralvaTra.Signum.Data.SeriesDescriptions.IsFENVEZA(l.SeriesDescriptionId)))
                    .ToList<Label>();
            }
        }
        #endregion //Properties

        #region Error
        public override string Error
        {
            get
            {
                // Each non-empty message is placed on its own line. If only the description is
                // missing, Error is that one message followed by a newline.
                StringBuilder stringBuilder = new StringBuilder();

                if (!string.IsNullOrEmpty(this["NewLabelName"]))
                    stringBuilder.AppendLine(this["NewLabelName"]);

                if (!string.IsNullOrEmpty(this["NewLabelDescription"]))
                    stringBuilder.AppendLine(this["NewLabelDescription"]);

                return stringBuilder.ToString();
            }
        }

        public override string this[string columnName]
        {
            get
            {
                // Only the description is checked here; every other column, NewLabelName included,
                // is validated by the base indexer.
                if (columnName == nameof(NewLabelDescription))
                {
                    if (NewLabelDescription == null)
                        return $"New label description may not be empty";
                }

                return base[columnName];
            }
        }
        #endregion //Error
    }
}
