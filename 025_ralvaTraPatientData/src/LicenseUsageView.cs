/*
 * Maps the LicenseUsageView entity type of PatManModel as an Entity Framework EntityObject, with
 * the same serialization attributes as LicenseUsage. Its entity key is composite: LicenseUsageId,
 * Class, Date, Units, Description and UserName together identify a row. Each of those six setters
 * skips all hooks and notifications when the value is unchanged. Id is the only member outside the
 * key; it is nullable, and its setter reports every write.
 */
using System;
using System.Data.Objects;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;

namespace ralvaTra.Patient.Data
{
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [EdmEntityTypeAttribute(NamespaceName="ralvaTra.Patient.Data.PatManModel", Name="LicenseUsageView")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public partial class LicenseUsageView : EntityObject
    {
        #region Factory Method
    
        /// <summary>
        /// Create a new LicenseUsageView object.
        /// </summary>
        /// <param name="licenseUsageId">Initial value of the LicenseUsageId property.</param>
        /// <param name="class">Initial value of the Class property.</param>
        /// <param name="date">Initial value of the Date property.</param>
        /// <param name="units">Initial value of the Units property.</param>
        /// <param name="description">Initial value of the Description property.</param>
        /// <param name="userName">Initial value of the UserName property.</param>
        public static LicenseUsageView CreateLicenseUsageView(global::System.Guid licenseUsageId, global::System.Guid @class, global::System.DateTime date, global::System.Int32 units, global::System.String description, global::System.String userName)
        {
            // All six key members are assigned through their setters, so the new object gets a
            // complete composite key. Because each field starts at its default, a default argument
            // hits the equality guard and nothing is reported. For example, Units = 0 matches the
            // initial 0, and a null description or userName matches the initial null, so those
            // values are kept without reaching the non-null check in SetValidValue.
            LicenseUsageView licenseUsageView = new LicenseUsageView();
            licenseUsageView.LicenseUsageId = licenseUsageId;
            licenseUsageView.Class = @class;
            licenseUsageView.Date = date;
            licenseUsageView.Units = units;
            licenseUsageView.Description = description;
            licenseUsageView.UserName = userName;
            return licenseUsageView;
        }

        #endregion
        #region Primitive Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid LicenseUsageId
        {
            get
            {
                return _LicenseUsageId;
            }
            set
            {
                // Every key member of this view has this guard, so reassigning an equal value
                // never reaches the hooks, the change tracker or PropertyChanged.
                if (_LicenseUsageId != value)
                {
                    OnLicenseUsageIdChanging(value);
                    ReportPropertyChanging("LicenseUsageId");
                    // Reached only when the value differs, so the stored key member changes
                    // exactly when a notification is raised.
                    _LicenseUsageId = StructuralObject.SetValidValue(value, "LicenseUsageId");
                    ReportPropertyChanged("LicenseUsageId");
                    OnLicenseUsageIdChanged();
                }
            }
        }
        /// <summary>
        /// Guid.Empty until the factory or the setter assigns a value.
        /// </summary>
        private global::System.Guid _LicenseUsageId;
        partial void OnLicenseUsageIdChanging(global::System.Guid value);
        partial void OnLicenseUsageIdChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid Class
        {
            get
            {
                return _Class;
            }
            set
            {
                // Example: if Class already holds a given Guid, assigning that same Guid returns
                // at once; any other Guid runs the full Changing, report, store, report, Changed
                // sequence.
                if (_Class != value)
                {
                    OnClassChanging(value);
                    ReportPropertyChanging("Class");
                    _Class = StructuralObject.SetValidValue(value, "Class");
                    ReportPropertyChanged("Class");
                    OnClassChanged();
                }
            }
        }
        private global::System.Guid _Class;
        partial void OnClassChanging(global::System.Guid value);
        partial void OnClassChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.DateTime Date
        {
            get
            {
                return _Date;
            }
            set
            {
                // DateTime equality compares only ticks, so two values with the same ticks but a
                // different Kind count as equal, and the setter then does nothing, even though
                // Kind differs.
                if (_Date != value)
                {
                    OnDateChanging(value);
                    ReportPropertyChanging("Date");
                    _Date = StructuralObject.SetValidValue(value, "Date");
                    ReportPropertyChanged("Date");
                    OnDateChanged();
                }
            }
        }
        private global::System.DateTime _Date;
        partial void OnDateChanging(global::System.DateTime value);
        partial void OnDateChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 Units
        {
            get
            {
                return _Units;
            }
            set
            {
                // With Units at 5, setting 5 returns immediately, while setting 6 runs the whole
                // sequence and stores 6.
                if (_Units != value)
                {
                    OnUnitsChanging(value);
                    ReportPropertyChanging("Units");
                    _Units = StructuralObject.SetValidValue(value, "Units");
                    ReportPropertyChanged("Units");
                    OnUnitsChanged();
                }
            }
        }
        private global::System.Int32 _Units;
        partial void OnUnitsChanging(global::System.Int32 value);
        partial void OnUnitsChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String Description
        {
            get
            {
                return _Description;
            }
            set
            {
                // C# string != compares contents, not references, so a separate string instance
                // with the same characters is treated as unchanged.
                if (_Description != value)
                {
                    OnDescriptionChanging(value);
                    ReportPropertyChanging("Description");
                    // Passing false makes null invalid, but because of the guard above, null is
                    // rejected only when the current value is non-null; a null that replaces null
                    // never gets here.
                    _Description = StructuralObject.SetValidValue(value, false, "Description");
                    ReportPropertyChanged("Description");
                    OnDescriptionChanged();
                }
            }
        }
        private global::System.String _Description;
        partial void OnDescriptionChanging(global::System.String value);
        partial void OnDescriptionChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String Id
        {
            get
            {
                return _Id;
            }
            set
            {
                // Id is not part of the key, so it has no guard: writing the same string still
                // raises both notifications. The true argument lets it hold null.
                OnIdChanging(value);
                ReportPropertyChanging("Id");
                _Id = StructuralObject.SetValidValue(value, true, "Id");
                ReportPropertyChanged("Id");
                OnIdChanged();
            }
        }
        private global::System.String _Id;
        partial void OnIdChanging(global::System.String value);
        partial void OnIdChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String UserName
        {
            get
            {
                return _UserName;
            }
            set
            {
                if (_UserName != value)
                {
                    OnUserNameChanging(value);
                    ReportPropertyChanging("UserName");
                    // Non-nullable string key member, checked the same way as Description: null is
                    // rejected only when it would replace a non-null value.
                    _UserName = StructuralObject.SetValidValue(value, false, "UserName");
                    ReportPropertyChanged("UserName");
                    OnUserNameChanged();
                }
            }
        }
        /// <summary>
        /// Starts as null on a new object until the factory or the setter assigns a name.
        /// </summary>
        private global::System.String _UserName;
        partial void OnUserNameChanging(global::System.String value);
        partial void OnUserNameChanged();

        #endregion

    
    }
}
