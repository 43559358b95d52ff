/*
 * Manages the name of a new label typed in the sensors settings, checks it against the label lists
 * and reports problems through IDataErrorInfo. The constructor builds a SeriesDescriptionHelper,
 * creates a blank Label from the virtual description, azimuth and longitude defaults, and
 * subscribes to ConfigLoaded. Each config load attaches a ConfigCacheStatusChanged handler, which
 * rebuilds the new label and re-announces the label lists when a cache change is applied. The
 * NewLabelName setter only records flags, and the indexer later turns them into a message, so the
 * two must be changed together.
 */
using ralvaTra.Signum.Data;
using ralvaTra.Signum.ViewModels.Logics;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Toolbox.Utils;
using Toolbox.Utils.ExtensionMethods;

namespace ralvaTra.Signum.ViewModels.Settings
{
    public class SensorsViewModelBase : LabelViewModelBase, IDataErrorInfo
    {
        /// <summary>
        /// These three flags are cleared at the start of every NewLabelName assignment, set by that
        /// setter, and read by the indexer to pick the error message.
        /// </summary>
        protected bool _labelNameAlreadyExists;
        protected bool _labelNameIsUnavailable;
        protected bool _labelNameHasLeadingOrTrailingSpaces;
        /// <summary>
        /// Holds either a freshly built Label or, after the name of an available label is typed,
        /// that available Label instance itself.
        /// </summary>
        protected Label _newLabel;
        protected string _unavailableMessage;

        /// <summary>
        /// These defaults are read by _CreateNewLabel, which also runs from this constructor, so an
        /// override executes before a derived constructor body has assigned anything.
        /// </summary>
        protected virtual SeriesDescription _NewLabelDescription
        {
            get { return null; }
        }

        protected virtual double _NewLabelLongitude
        {
            get { return 0.0; }
        }

        protected virtual double _NewLabelAzimuth
        {
            get { return 0.0; }
        }

        protected SeriesDescriptionHelper _SeriesDescriptionHelper { get; set; }

        public SensorsViewModelBase(SignumStateManager state, MontageGroupViewModel groupVm) : base(state, groupVm)
        {
            _SeriesDescriptionHelper = new SeriesDescriptionHelper(State);
            // The new label is created before subscribing, so NewLabelName has a value as soon as
            // construction ends.
            _CreateNewLabel();
            State.ConfigLoaded += _ConfigLoaded;
        }

        private void _ConfigLoaded()
        {
            // Removing the handler before adding it keeps a single subscription when ConfigLoaded
            // fires more than once.
            State.ConfigCache.ConfigCacheStatusChanged -= _ConfigCacheStatusChanged;
            State.ConfigCache.ConfigCacheStatusChanged += _ConfigCacheStatusChanged;
        }

        public override void Dispose()
        {
            // Both event subscriptions are dropped before the helper is disposed, so no handler
            // runs against a null helper.
            State.ConfigLoaded -= _ConfigLoaded;
            if (State.ConfigCache != null)
            {
                State.ConfigCache.ConfigCacheStatusChanged -= _ConfigCacheStatusChanged;
            }
            _SeriesDescriptionHelper.Dispose();
            _SeriesDescriptionHelper = null;
            base.Dispose();
        }

        protected virtual void _CreateNewLabel()
        {
            _newLabel = new Label(descr: _NewLabelDescription, azim: _NewLabelAzimuth, long_: _NewLabelLongitude);
            _NotifyNewLabel();
        }

        protected virtual void _NotifyNewLabel()
        {
            _SendPropertyChanged("NewLabelName");
        }

        /// <summary>
        /// Returns true only for a non-blank name that no label in AllLabels has, compared
        /// ordinally and ignoring case; with a label "Fp1" present, both "fp1" and "  " give false.
        /// </summary>
        protected bool _IsNameNonEmptyAndUnique(string name)
        {
            return !string.IsNullOrWhiteSpace(name) &&
                   AllLabels.Count(l => l.Name.EqualsOrdinalIgnoreCase(name)) == 0;
        }
        protected virtual void _ConfigCacheStatusChanged(object sender, ConfigCacheEventArgs e)
        {
            try
            {
                // Only an applied cache change rebuilds the new label; every other status change
                // is ignored.
                if (e.Applied == false)
                {
                    return;
                }
                _CreateNewLabel();
                _NotifyAvailableLabelsChanged();
            }
            catch (Exception exc)
            {
                // Exceptions from the handler are logged and not rethrown to the event source.
                _Logger.Error("_ConfigCacheStatusChanged event handler error.", exc);
            }
        }

        public virtual string NewLabelName
        {
            get
            {
                if (_newLabel == null)
                {
                    return null;
                }

                return _newLabel.Name;
            }
            set
            {
                // All flags are reset first, so each assignment is validated from scratch.
                _labelNameAlreadyExists = false;
                _labelNameIsUnavailable = false;
                _labelNameHasLeadingOrTrailingSpaces = false;
                // Both null and "" start a fresh label: null keeps the name the Label constructor
                // gives, while "" forces an empty name, which the indexer reports as
                // EnterValidLabelNameString.
                if (string.IsNullOrEmpty(value))
                {
                    _CreateNewLabel();
                    if (value == string.Empty)
                    {
                        _newLabel.Name = string.Empty;
                    }
                    _SendPropertyChanged("NewLabelName");
                    return;
                }

                // Typing an available label's name in any case selects that Label object, with no
                // error flags.
                Label label = AvailableLabels.FirstOrDefault(l => l.Name.EqualsOrdinalIgnoreCase(value));
                if (label != null)
                {
                    _newLabel = label;
                    _SendPropertyChanged("NewLabelName");
                    return;
                }
                if (label == null)
                {
                    label = ExistingLabels.FirstOrDefault(l => l.Name.EqualsOrdinalIgnoreCase(value));
                    if (label != null)
                    {
                        _labelNameAlreadyExists = true;
                    }
                    if (UnAvailableLabels.FirstOrDefault(l => l.Name.EqualsOrdinalIgnoreCase(value)) != null)
                    {
                        _labelNameIsUnavailable = true;
                    }
                }

                // Example: " Fp1" trims to length 3 against 4, so the padding flag is set.
                if (value.Trim().Length != value.Length)
                {
                    _labelNameHasLeadingOrTrailingSpaces = true;
                }

                // A fresh label is made if the current one is an available label chosen earlier,
                // so the rename below does not overwrite that label's name.
                if (AvailableLabels.Contains(_newLabel))
                {
                    _CreateNewLabel();
                }

                // The name is stored even when a flag is set; the problem is reported only through
                // the indexer.
                _newLabel.Name = value;
                _SendPropertyChanged("NewLabelName");
            }
        }

        protected void _NotifyAvailableLabelsChanged()
        {
            _SendPropertyChanged("AvailableLabels");
            _SendPropertyChanged("AvailableLabelNamesForSelectedSystem");
        }

        public IEnumerable<String> AvailableLabelNamesForSelectedSystem
        {
            get { return AvailableLabels.Select(l => l.Name); }
        }

        public virtual IEnumerable<Label> AvailableLabels
        {
            get
            {
                if (AllLabels == null)
                {
                    return new Label[0];
                }
                // A label counts as available when no existing label has the same lower-cased
                // name. Here ExistingLabels returns every label in AllLabels, so this is empty
                // unless a subclass overrides one of them.
                return
                    AllLabels
                        .Where(l => !ExistingLabels.Select(s => s.Name.ToLower()).Contains(l.Name.ToLower()))
                        .ToList();
            }
        }

        public virtual IEnumerable<Label> ExistingLabels
        {
            get
            {
                if (AllLabels == null)
                {
                    return new Label[0];
                }
                return AllLabels.ToList();
            }
        }

        public virtual IEnumerable<Label> UnAvailableLabels
        {
            get { return new Label[0]; }
        }


        /// <summary>
        /// Delegates to the NewLabelName check, so that field's message is the only object-level
        /// error.
        /// </summary>
        public virtual string Error
        {
            get { return this["NewLabelName"]; }
        }

        /// <summary>
        /// Checks run in a fixed order and the first match wins: blank but not null, then already
        /// existing, then unavailable, then padded. For " " the blank check fires before the
        /// padding one. Any other column, or no problem, gives an empty string.
        /// </summary>
        public virtual string this[string columnName]
        {
            get
            {
                if (columnName == "NewLabelName")
                {
                    if (string.IsNullOrWhiteSpace(NewLabelName) && NewLabelName != null)
                    {
                        return _LoadString("EnterValidLabelNameString");
                    }

                    if (_labelNameAlreadyExists)
                    {
                        return _LoadString("LabelNameAlreadyExistsMessage");
                    }

                    if (_labelNameIsUnavailable)
                    {
                        return _unavailableMessage;
                    }

                    if (_labelNameHasLeadingOrTrailingSpaces)
                    {
                        return _LoadString("LabelNameHasLeadingOrTrailingSpaces");
                    }

                }

                return string.Empty;
            }
        }
    }
}
