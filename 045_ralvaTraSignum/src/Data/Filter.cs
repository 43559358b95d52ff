/*
 * Filter is a serializable settings record holding a type id, lower and upper bounds, and a Guid
 * identity created at construction. Its setters store the value and raise a change notice through
 * the base class. Duplicate gives each copy a fresh Guid, so a copy does not equal its source.
 */
using ralvaTra.Patient.Data;
using ralvaTra.Signum.Data.Properties;

using System;
using System.Runtime.Serialization;

using Toolbox.Utils;

namespace ralvaTra.Signum.Data
{
    [DataContract]
    public class Filter
        : SignumDataBase, ISettingsInfo
    {
        public override string ToString()
        {
            // The Guid is left out, so two filters differing only in identity print the same.
            return "Filter: lower=" + _lower + ", upper=" + _upper + ", type=" + _filterTypeId;
        }

        [DataMember]
        private Guid _filterId;

        [DataMember]
        private short _filterTypeId;

        [DataMember]
        private double _lower;

        [DataMember]
        private double _upper;


        public Filter()
        {
            _filterId = Guid.NewGuid();
        }

        /// <summary>
        /// Chaining to the parameterless constructor gives each filter its own Guid before the
        /// values are set.
        /// </summary>
        public Filter(short filterTypeId, double lower, double upper) : this()
        {
            _lower = lower;
            _upper = upper;
            _filterTypeId = filterTypeId;
        }

        public override bool Equals(object obj)
        {

            Filter filter = obj as Filter;

            if (filter == null)
            {
                return false;
            }

            if (this == filter)
            {
                return true;
            }

            if (this.GetType() != filter.GetType())
            {
                return false;
            }

            // The Guid is part of the check, so two separately created filters with the same type
            // and bounds are not equal.
            if (_filterId != filter._filterId
                || _filterTypeId != filter._filterTypeId
                || !_lower.IsEqualHelper(filter._lower)
                || !_upper.IsEqualHelper(filter._upper))
            {
                return false;
            }

            return true;
        }

        public override int GetHashCode()
        {
            // Hashing only the type id stays consistent with Equals, because equal filters always
            // share a type id.
            return _filterTypeId.GetHashCode();
        }

        public short FilterTypeId
        {
            get { return _filterTypeId; }
            set
            {
                _filterTypeId = value;
                this._SendPropertyChanged("FilterTypeId");
            }
        }

        public Guid FilterId
        {
            get { return _filterId; }
            set
            {
                // Unlike the other setters, this one raises no notice when the value is unchanged.
                if (value == _filterId)
                {
                    return;
                }

                _filterId = value;
                this._SendPropertyChanged("FilterId");
            }
        }

        public double Lower
        {
            get { return _lower; }
            set
            {
                _lower = value;
                this._SendPropertyChanged("Lower");
            }
        }
        public double Upper
        {
            get { return _upper; }
            set
            {
                _upper = value;
                this._SendPropertyChanged("Upper");
            }
        }

        #region INamedInfo Members

        public Guid InfoType
        {
            get { return InfoTypes.FilterInfo; }
        }

        public string UniqueId
        {
            get { return _filterId.ToString(); }
        }

        public string Name { get; set; }

        #endregion

        public override void SubscribeToChange()
        {
            
        }

        
        #region ICloneable Members

        public override Object Duplicate()
        {
            var clone = base.Duplicate() as Filter;
            // Going through the setter raises a FilterId change on the copy, and gives the copy
            // its own UniqueId.
            clone.FilterId = Guid.NewGuid();
            return clone;


        }

        #endregion

        #region IPreApply Members

        public void PreApply()
        {
            ;
        }

        #endregion
      
        
    }

}
