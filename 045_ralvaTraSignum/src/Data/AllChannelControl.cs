/*
 * Holds all-channel display settings: sensitivity, deflection, a filter group id and a
 * serializable list of filters. High-pass, low-pass, notch and notch frequency are not stored here
 * but read and written through a FilterHelper that wraps the Filters collection and is created
 * lazily on first use. The helper's change events are forwarded as this object's own
 * property-change notifications. Equals compares values with a tolerance plus the filter sequence,
 * Duplicate makes a copy with fresh ids and duplicated filters, and Dispose detaches and releases
 * the helper.
 */
using ralvaTra.Patient.Extensions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;

namespace ralvaTra.Signum.Data
{
    [DataContract]
    public class AllChannelControl : SignumDataBase, ISettingsInfo
    {
        /// <summary>Deep copy (SignumDataBase.Clone) typed as AllChannelControl.</summary>
        public new AllChannelControl Clone() { return (AllChannelControl)base.Clone(); }

        [DataMember]
        private Guid _allChannelControlId;
        [DataMember]
        private double _sensitivity;
        [DataMember]
        private double _deflection;
        [DataMember]
        private Guid _filterGroupId;
        /// <summary>
        /// Not a data member, so after deserialization it is null and gets rebuilt over the
        /// restored Filters on next access.
        /// </summary>
        private FilterHelper _filterHelper = null;
        public Guid AllChannelControlId { 
            get => _allChannelControlId;
            set { _allChannelControlId = value; }
         }

        /// <summary>
        /// Same value as AllChannelControlId; the constructors store their perspectiveId argument
        /// in that field.
        /// </summary>
        public Guid PerspectiveId => _allChannelControlId;

        [DataMember]
        public ObservableCollection<Filter> Filters { get; private set; }

        FilterHelper _FilterHelper
        {
            get
            {
                // The helper is created and subscribed only once; later reads reuse it until
                // Dispose sets it back to null.
                if (_filterHelper == null)
                {
                    _filterHelper = new FilterHelper(Filters);
                    _filterHelper.PropertyChanged += _FilterHelperPropertyChanged;
                }
                return _filterHelper;
            }
        }

        public AllChannelControl()
        {
            Filters = new ObservableCollection<Filter>();
            FilterGroupId = Guid.NewGuid();
        }

        /// <summary>
        /// Defaults: sensitivity 70, deflection 100, no filters and a new random filter group id.
        /// </summary>
        public AllChannelControl(Guid perspectiveId)
            : this(70, 100, new Filter[] { }, Guid.NewGuid(), perspectiveId)
        {
        }

        /// <summary>No filters.</summary>
        public AllChannelControl(double sensitivity, double deflection) : this(sensitivity, deflection, new Filter[0]) { }

        /// <summary>
        /// Both the filter group id and the control id are new random Guids.
        /// </summary>
        public AllChannelControl(double sensitivity, double deflection, Filter[] filters)
            : this(sensitivity, deflection, filters, Guid.NewGuid(), Guid.NewGuid())
        {
        }

        public AllChannelControl(
            double sensitivity, double deflection,
            IEnumerable<Filter> filters,
            Guid filterGroupId,
            Guid perspectiveId)
        {
            // Copies the given filters into a new collection, so later changes to the caller's
            // array do not reach this object.
            Filters = new ObservableCollection<Filter>(filters);
            _sensitivity = sensitivity;
            _deflection = deflection;
            _filterGroupId = filterGroupId;
            _allChannelControlId = perspectiveId;
        }

        private void _FilterHelperPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            _SendPropertyChanged(e.PropertyName);
        }

        public override bool Equals(object o)
        {
            var settings = o as AllChannelControl;
            if (settings == null)
            {
                return false;
            }

            // A tolerance of 0.0001 applies. For example, 70 and 70.00005 count as equal, while 70
            // and 70.001 do not.
            if ((Math.Abs(_sensitivity - settings.Sensitivity) > 0.0001) ||
                (Math.Abs(_deflection - settings.Deflection) > 0.0001))
            {
                return false;
            }

            // The order of the filters matters, and each pair is compared with Filter.Equals.
            if (!Filters.SequenceEqual(settings.Filters))
            {
                return false;
            }

            // Read through the helper, and compared exactly without a tolerance.
            if (NotchFrequency != settings.NotchFrequency)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Hashes only the filter count, which Equals requires to match, because sensitivity and
        /// deflection are compared with a tolerance and cannot be hashed consistently.
        /// </summary>
        public override int GetHashCode()
        {
            return Filters.Count;
        }

        public double Sensitivity
        {
            get { return _sensitivity; }
            set
            {
                // The change is raised even when the new value equals the old one.
                _sensitivity = value;
                _SendPropertyChanged("Sensitivity");
            }
        }

        public double Deflection
        {
            get { return _deflection; }
            set
            {
                _deflection = value;
                _SendPropertyChanged("Deflection");
            }
        }

        public Guid FilterGroupId
        {
            get { return _filterGroupId; }
            set { _filterGroupId = value; _SendPropertyChanged("FilterGroupId"); }
        }

        public double HighPass
        {
            // No notification is raised here; any change the helper reports reaches listeners
            // through _FilterHelperPropertyChanged.
            get { return _FilterHelper.HighPass; }
            set { _FilterHelper.HighPass = value; }
        }

        public double LowPass
        {
            get { return _FilterHelper.LowPass; }
            set { _FilterHelper.LowPass = value; }
        }

        public bool Notch
        {
            get { return _FilterHelper.Notch; }
            set { _FilterHelper.Notch = value; }
        }

        /// <summary>
        ///     Hz
        /// </summary>
        [DataMember]
        public double NotchFrequency
        {
            get { return _FilterHelper.NotchFrequency; }
            set
            {
                // Skips the write when the value is unchanged, so the helper is not touched
                // needlessly.
                if (_FilterHelper.NotchFrequency == value)
                {
                    return;
                }

                _FilterHelper.NotchFrequency = value;
            }
        }

        public NotchFrequency NotchFrequencyEnum
        {
            // The (ushort) cast drops any fraction, so 50.7 becomes 50 before conversion to the
            // enum. The setter stores the enum's integer value as a double.
            get { return (NotchFrequency)(ushort)NotchFrequency; }
            set { NotchFrequency = (int)value; }
        }

        public Guid InfoType => InfoTypes.AllChannelInfo;

        public string UniqueId => _allChannelControlId.ToString();

        public string Name { get; set; }

        public override void SubscribeToChange()
        {
            // Reading _FilterHelper creates the helper if it is missing, and creation already
            // attaches this handler.
            _FilterHelper.PropertyChanged += _FilterHelperPropertyChanged;
        }

        public void PreApply()
        {
        }

        public override object Duplicate()
        {
            var duplicate = base.Duplicate() as AllChannelControl;
            // New ids keep the copy from sharing identity or filter group with the original.
            duplicate.AllChannelControlId = Guid.NewGuid();
            duplicate.FilterGroupId = Guid.NewGuid();
            // Whatever base.Duplicate left in Filters is replaced by duplicates of this object's
            // filters, so edits to the copy's filters leave the original's untouched.
            duplicate.Filters.Clear();
            foreach(Filter filter in Filters)
            {
                duplicate.Filters.Add(filter.Duplicate() as Filter);
            }
            return duplicate;
        }

        public override void Dispose()
        {
            if(_filterHelper != null)
            { 
                // Unsubscribes before disposing the helper. Setting the field to null makes any
                // later access build a fresh helper.
                _filterHelper.PropertyChanged -= _FilterHelperPropertyChanged;
                _filterHelper.Dispose();
                _filterHelper = null;
            }
            Filters.Clear();
            base.Dispose();
        }
    }
}
