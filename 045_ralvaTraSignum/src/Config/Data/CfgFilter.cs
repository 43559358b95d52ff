/*
 * Maps one filter row of the configuration model to and from the Filter settings object. The
 * entity stores a key, the owning group id, a type code and optional lower and upper bounds. The
 * constructor that takes a Filter and the Update method turn NaN bounds into null columns, and
 * ConvertToInfo turns null back into NaN. Each property setter follows the Entity Framework
 * pattern of raising changing and changed notifications around the store, so the object context
 * can track edits.
 */
using System;
using Signum.VitalSigns.CMS;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using ralvaTra.Signum.Data;

namespace ralvaTra.Signum.Config.Data
{
	/// <summary>
	/// No Metadata Documentation available.
	/// </summary>
	[EdmEntityTypeAttribute(NamespaceName="ConfigModel", Name="CfgFilter")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
	public partial class CfgFilter : EntityObject, ICfgBase
	{
		#region Factory Method
	
		/// <summary>
		/// Create a new CfgFilter object.
		/// </summary>
        public static CfgFilter CreateCfgFilter(global::System.Guid filterId, global::System.Guid filterGroupId, global::System.Int16 filterTypeId)
		{
			// new CfgFilter() already assigns a random FilterId through the parameterless
			// constructor, and the next line replaces it with the caller's key.
			CfgFilter cfgFilter = new CfgFilter();
			cfgFilter.FilterId = filterId;
			cfgFilter.FilterGroupId = filterGroupId;
			cfgFilter.FilterTypeId = filterTypeId;
			return cfgFilter;
		}

		#endregion
		#region Primitive Properties
	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
		public global::System.Guid FilterId
		{
			get
			{
				return _FilterId;
			}
			set
			{
				// Only the key setter does nothing when the value is unchanged; the other setters
				// below report a change on every assignment, even of the same value.
				if (_FilterId != value)
				{
					// The partial hooks run only if another part of this partial class implements
					// them, and otherwise C# removes the calls. ReportPropertyChanging comes
					// before the store and ReportPropertyChanged after it, so the change tracker
					// sees both the old and the new value.
					OnFilterIdChanging(value);
					ReportPropertyChanging("FilterId");
					_FilterId = StructuralObject.SetValidValue(value);
					ReportPropertyChanged("FilterId");
					OnFilterIdChanged();
				}
			}
		}
		private global::System.Guid _FilterId;
		partial void OnFilterIdChanging(global::System.Guid value);
		partial void OnFilterIdChanged();
	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
		public global::System.Guid FilterGroupId
		{
			get
			{
				return _FilterGroupId;
			}
			set
			{
				OnFilterGroupIdChanging(value);
				ReportPropertyChanging("FilterGroupId");
				_FilterGroupId = StructuralObject.SetValidValue(value);
				ReportPropertyChanged("FilterGroupId");
				OnFilterGroupIdChanged();
			}
		}
		private global::System.Guid _FilterGroupId;
		partial void OnFilterGroupIdChanging(global::System.Guid value);
		partial void OnFilterGroupIdChanged();
	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
		public global::System.Int16 FilterTypeId
		{
			get
			{
				return _FilterTypeId;
			}
			set
			{
				OnFilterTypeIdChanging(value);
				ReportPropertyChanging("FilterTypeId");
				_FilterTypeId = StructuralObject.SetValidValue(value);
				ReportPropertyChanged("FilterTypeId");
				OnFilterTypeIdChanged();
			}
		}
		private global::System.Int16 _FilterTypeId;
		partial void OnFilterTypeIdChanging(global::System.Int16 value);
		partial void OnFilterTypeIdChanged();
	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
		public Nullable<global::System.Double> Lower
		{
			get
			{
				return _Lower;
			}
			set
			{
				OnLowerChanging(value);
				ReportPropertyChanging("Lower");
				_Lower = StructuralObject.SetValidValue(value);
				ReportPropertyChanged("Lower");
				OnLowerChanged();
			}
		}
		/// <summary>
		/// Null means the filter has no lower bound; the Filter settings object expresses the same
		/// thing as NaN.
		/// </summary>
		private Nullable<global::System.Double> _Lower;
        partial void OnLowerChanging(Nullable<global::System.Double> value);
        partial void OnLowerChanged();
	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
		public Nullable<global::System.Double> Upper
		{
			get
			{
				return _Upper;
			}
			set
			{
				OnUpperChanging(value);
				ReportPropertyChanging("Upper");
				_Upper = StructuralObject.SetValidValue(value);
				ReportPropertyChanged("Upper");
				OnUpperChanged();
			}
		}
		private Nullable<global::System.Double> _Upper;
        partial void OnUpperChanging(Nullable<global::System.Double> value);
        partial void OnUpperChanged();
	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
		public Nullable<global::System.DateTime> LastUpdated
		{
			get
			{
				return _LastUpdated;
			}
			set
			{
				OnLastUpdatedChanging(value);
				ReportPropertyChanging("LastUpdated");
				_LastUpdated = StructuralObject.SetValidValue(value);
				ReportPropertyChanged("LastUpdated");
				OnLastUpdatedChanged();
			}
		}
		private Nullable<global::System.DateTime> _LastUpdated;
        partial void OnLastUpdatedChanging(Nullable<global::System.DateTime> value);
        partial void OnLastUpdatedChanged();

        #endregion

        /// <summary>
        /// Every instance starts with a fresh random key, so a filter created without an explicit
        /// id still gets a distinct FilterId.
        /// </summary>
        public CfgFilter()
        {
            FilterId = Guid.NewGuid();
        }

        public CfgFilter(Filter filter, Guid filterGroupId)
            : this()
        {
            // A Filter whose FilterId is Guid.Empty keeps the random key from the default
            // constructor, so a new settings filter gets its own row key.
            if(filter.FilterId != Guid.Empty)
            {
                FilterId = filter.FilterId;
            }
            FilterTypeId = filter.FilterTypeId;
            FilterGroupId = filterGroupId;
            // A NaN bound is stored as null: a Filter with Lower 0.5 and Upper NaN becomes Lower
            // 0.5 and Upper null.
            if (double.IsNaN(filter.Lower)) Lower = null; else Lower = filter.Lower;
            if (double.IsNaN(filter.Upper)) Upper = null; else Upper = filter.Upper;
        }


        /// <summary>
        /// Reverses the mapping, so null bounds become NaN again and the example above comes back
        /// as Lower 0.5 and Upper NaN. FilterGroupId and LastUpdated are not carried into the
        /// Filter.
        /// </summary>
        public ISettingsInfo ConvertToInfo()
        {
            return new Filter()
            {
                FilterId = this.FilterId,
                FilterTypeId = this.FilterTypeId,
                Lower = Lower ?? double.NaN,
                Upper = Upper ?? double.NaN,
            };
        }

        public void DeleteSubItems(ref ConfigEntities context)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Copies the type and both bounds with the same NaN-to-null rule as the constructor, while
        /// FilterId and FilterGroupId stay as they are, so the row keeps its identity and its
        /// group. Upper is set before Lower here, the reverse of the constructor, and this changes
        /// only the order of the change notifications.
        /// </summary>
        public void Update(Filter filter)
        {
            FilterTypeId = filter.FilterTypeId;
            if (double.IsNaN(filter.Upper)) Upper = null; else Upper = filter.Upper;
            if (double.IsNaN(filter.Lower)) Lower = null; else Lower = filter.Lower;
        }
    }
}
