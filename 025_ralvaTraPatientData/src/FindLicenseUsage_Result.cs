/*
 * An Entity Framework complex type holding one license-usage row: date, description, units, user
 * name, an optional id, patient names, patient id and site name. Every property setter runs the
 * same chain: a partial Changing hook, ReportPropertyChanging, validation through
 * StructuralObject.SetValidValue, ReportPropertyChanged and then a Changed hook. The three
 * patient-name setters end by raising a change notice for the computed FullName, so bound views
 * refresh it whenever any part of the name changes. The factory method builds a row from the four
 * required values.
 */
using ralvaTra.Patient.Extensions;
using System;
using System.ComponentModel;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;

namespace ralvaTra.Patient.Data
{
    [Serializable()]
    [EdmComplexType(NamespaceName = "ralvaTra.Patient.Data.PatManModel", Name = "FindLicenseUsage_Result")]
    [DataContract(IsReference = true)]
    public partial class FindLicenseUsage_Result : ComplexObject
    {
        #region Factory Method
    
        /// <summary>
        /// Create a new FindLicenseUsage_Result object.
        /// </summary>
        /// <param name="date">Initial value of the Date property.</param>
        /// <param name="description">Initial value of the Description property.</param>
        /// <param name="units">Initial value of the Units property.</param>
        /// <param name="userName">Initial value of the UserName property.</param>
        public static FindLicenseUsage_Result CreateFindLicenseUsage_Result(global::System.DateTime date, global::System.String description, global::System.Int32 units, global::System.String userName)
        {
            // Sets only the four non-nullable properties, and it sets them through their setters,
            // so each one runs its validation and notifications. Id, the patient fields and
            // SiteName stay null.
            return new FindLicenseUsage_Result
			{
				Date = date, 
				Description = description, 
				Units = units, 
				UserName = userName
			};
        }
        #endregion
        #region Primitive Properties
    
        /// <summary>
        /// IsNullable=false matches DateTime, which is a value type and can never be null anyway.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public global::System.DateTime Date
        {
            get
            {
                return _Date;
            }
            // The order matters: the Changing hook and ReportPropertyChanging run before the field
            // changes, so listeners still see the old value, and ReportPropertyChanged runs only
            // after the new value is stored.
            set
            {
                OnDateChanging(value);
                ReportPropertyChanging("Date");
                // For a value type, SetValidValue passes the value through unchanged.
                _Date = StructuralObject.SetValidValue(value, "Date");
                ReportPropertyChanged("Date");
                OnDateChanged();
            }
        }
        private global::System.DateTime _Date;
        /// <summary>
        /// A partial method with no body here; if no other part of the class supplies one, the
        /// compiler removes the calls to it.
        /// </summary>
        partial void OnDateChanging(global::System.DateTime value);
        partial void OnDateChanged();
    
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public global::System.String Description
        {
            get
            {
                return _Description;
            }
            set
            {
                OnDescriptionChanging(value);
                ReportPropertyChanging("Description");
                // The false argument marks the string as non-nullable, so SetValidValue throws a
                // ConstraintException for a null description instead of storing it.
                _Description = StructuralObject.SetValidValue(value, false, "Description");
                ReportPropertyChanged("Description");
                OnDescriptionChanged();
            }
        }
        private global::System.String _Description;
        partial void OnDescriptionChanging(global::System.String value);
        partial void OnDescriptionChanged();
    
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public global::System.Int32 Units
        {
            get
            {
                return _Units;
            }
            set
            {
                OnUnitsChanging(value);
                ReportPropertyChanging("Units");
                // Units is an Int32, so any value passes; no range is enforced here.
                _Units = StructuralObject.SetValidValue(value, "Units");
                ReportPropertyChanged("Units");
                OnUnitsChanged();
            }
        }
        private global::System.Int32 _Units;
        partial void OnUnitsChanging(global::System.Int32 value);
        partial void OnUnitsChanged();
    
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public global::System.String Id
        {
            get
            {
                return _Id;
            }
            set
            {
                OnIdChanging(value);
                ReportPropertyChanging("Id");
                // The true argument allows null, so Id may be left unset.
                _Id = StructuralObject.SetValidValue(value, true, "Id");
                ReportPropertyChanged("Id");
                OnIdChanged();
            }
        }
        private global::System.String _Id;
        partial void OnIdChanging(global::System.String value);
        partial void OnIdChanged();
    
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public global::System.String UserName
        {
            get
            {
                return _UserName;
            }
            set
            {
                OnUserNameChanging(value);
                ReportPropertyChanging("UserName");
                // Follows the same non-null rule as Description, so a null user name throws.
                _UserName = StructuralObject.SetValidValue(value, false, "UserName");
                ReportPropertyChanged("UserName");
                OnUserNameChanged();
            }
        }
        private global::System.String _UserName;
        partial void OnUserNameChanging(global::System.String value);
        partial void OnUserNameChanged();
    
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public global::System.String PatientLastName
        {
            get
            {
                return _PatientLastName;
            }
            set
            {
                OnPatientLastNameChanging(value);
                ReportPropertyChanging("PatientLastName");
                // Nullable like the other patient fields, so a row with no patient is still valid.
                _PatientLastName = StructuralObject.SetValidValue(value, true, "PatientLastName");
                ReportPropertyChanged("PatientLastName");
                OnPatientLastNameChanged();
            }
        }
        private global::System.String _PatientLastName;
        partial void OnPatientLastNameChanging(global::System.String value);

        /// <summary>
        /// Written here as a full method rather than a partial declaration, so the last-name setter
        /// always ends by reporting FullName as changed.
        /// </summary>
        private void OnPatientLastNameChanged()
        {
            OnPropertyChanged("FullName");
        }
    
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public global::System.String PatientFirstName
        {
            get
            {
                return _PatientFirstName;
            }
            set
            {
                OnPatientFirstNameChanging(value);
                ReportPropertyChanging("PatientFirstName");
                _PatientFirstName = StructuralObject.SetValidValue(value, true, "PatientFirstName");
                ReportPropertyChanged("PatientFirstName");
                OnPatientFirstNameChanged();
            }
        }
        private global::System.String _PatientFirstName;
        partial void OnPatientFirstNameChanging(global::System.String value);

        /// <summary>
        /// A first-name change also raises the FullName notice, just as a last-name change does.
        /// </summary>
        private void OnPatientFirstNameChanged()
        {
            OnPropertyChanged("FullName");
        }
    
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public global::System.String PatientMiddleNames
        {
            get
            {
                return _PatientMiddleNames;
            }
            set
            {
                OnPatientMiddleNamesChanging(value);
                ReportPropertyChanging("PatientMiddleNames");
                _PatientMiddleNames = StructuralObject.SetValidValue(value, true, "PatientMiddleNames");
                ReportPropertyChanged("PatientMiddleNames");
                OnPatientMiddleNamesChanged();
            }
        }
        private global::System.String _PatientMiddleNames;
        partial void OnPatientMiddleNamesChanging(global::System.String value);

        /// <summary>
        /// Middle names are part of FullName too, so changing them raises its notice as well.
        /// </summary>
        private void OnPatientMiddleNamesChanged()
        {
            OnPropertyChanged("FullName");
        }
    
        /// <summary>
        /// ID of the patient, in string format
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public global::System.String PatientId
        {
            get
            {
                return _PatientId;
            }
            set
            {
                OnPatientIdChanging(value);
                ReportPropertyChanging("PatientId");
                _PatientId = StructuralObject.SetValidValue(value, true, "PatientId");
                ReportPropertyChanged("PatientId");
                OnPatientIdChanged();
            }
        }
        private global::System.String _PatientId;
        partial void OnPatientIdChanging(global::System.String value);
        partial void OnPatientIdChanged();
    
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public global::System.String SiteName
        {
            get
            {
                return _SiteName;
            }
            set
            {
                OnSiteNameChanging(value);
                ReportPropertyChanging("SiteName");
                _SiteName = StructuralObject.SetValidValue(value, true, "SiteName");
                ReportPropertyChanged("SiteName");
                OnSiteNameChanged();
            }
        }
        private global::System.String _SiteName;
        partial void OnSiteNameChanging(global::System.String value);
        partial void OnSiteNameChanged();

        /// <summary>
        /// Read-only and computed from the three name parts on every read, with no backing field.
        /// It has no DataMember or EdmScalarProperty, so it is neither serialized nor mapped.
        /// </summary>
        public string FullName
        {
            get
            {
                return NameBuilder.GetFullNameString(PatientFirstName, PatientMiddleNames, PatientLastName, true);
            }
        }

        #endregion

    }
}
