/*
 * Holds a perspective's Guid, name and last-update time as an Entity Framework complex object in
 * which every field is optional. There is no factory, so instances start with all three values
 * null and are filled through the setters. Each setter runs its Changing hook, reports the change,
 * stores the value, reports completion and runs the Changed hook, without comparing with the old
 * value.
 */
namespace ralvaTra.Signum.Config.Data
{
    using System;
    using System.Data.Objects.DataClasses;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;
    
    
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    [EdmComplexTypeAttribute(NamespaceName="ConfigModel", Name="PerspectiveLastUpdatedDS_Result")]
    public partial class PerspectiveLastUpdatedDS_Result : ComplexObject
    {
        #region Primitive Properties
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Guid> PerspectiveId
        {
            get
            {
                return _PerspectiveId;
            }
            set
            {
                // With no guard, setting null over null still raises every hook and report.
                OnPerspectiveIdChanging(value);
                ReportPropertyChanging("PerspectiveId");
                _PerspectiveId = StructuralObject.SetValidValue(value, "PerspectiveId");
                ReportPropertyChanged("PerspectiveId");
                OnPerspectiveIdChanged();
            }
        }
        private Nullable<global::System.Guid> _PerspectiveId;
        partial void OnPerspectiveIdChanging(Nullable<global::System.Guid> value);
        partial void OnPerspectiveIdChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String Name
        {
            get
            {
                return _Name;
            }
            set
            {
                OnNameChanging(value);
                ReportPropertyChanging("Name");
                // Passing true accepts null, unlike the required string columns of the entities,
                // so a row without a name stores null instead of throwing.
                _Name = StructuralObject.SetValidValue(value, true, "Name");
                ReportPropertyChanged("Name");
                OnNameChanged();
            }
        }
        private global::System.String _Name;
        partial void OnNameChanging(global::System.String value);
        partial void OnNameChanged();
    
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
                // A null LastUpdated stays distinct from DateTime.MinValue, so readers can tell a
                // missing time from a real one by HasValue.
                _LastUpdated = StructuralObject.SetValidValue(value, "LastUpdated");
                ReportPropertyChanged("LastUpdated");
                OnLastUpdatedChanged();
            }
        }
        private Nullable<global::System.DateTime> _LastUpdated;
        partial void OnLastUpdatedChanging(Nullable<global::System.DateTime> value);
        partial void OnLastUpdatedChanged();

        #endregion

    
    }
}
