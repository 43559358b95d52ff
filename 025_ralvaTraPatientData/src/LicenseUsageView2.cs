/*
 * Maps the LicenseUsageView2 entity type of PatManModel as an EntityObject. It has the same
 * six-member composite key and the same nullable Id as LicenseUsageView, plus four nullable
 * patient fields. Setting PatientLastName, PatientFirstName or PatientMiddleNames also raises
 * PropertyChanged for FullName, an unmapped value that NameBuilder computes from those three parts
 * on each read. The unmapped LicenseUsageView property exposes this row as a LicenseUsageView
 * built by PropertyCopy from the current object.
 */
using System;
using System.Data.Objects;
using System.Data.Objects.DataClasses;
using System.Linq;
using System.Runtime.Serialization;
using ralvaTra.Patient.Extensions;
using Toolbox.Utils;

namespace ralvaTra.Patient.Data
{
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [EdmEntityTypeAttribute(NamespaceName="ralvaTra.Patient.Data.PatManModel", Name="LicenseUsageView2")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public partial class LicenseUsageView2 : EntityObject
    {
        #region Factory Method
    
        /// <summary>
        /// Create a new LicenseUsageView2 object.
        /// </summary>
        /// <param name="licenseUsageId">Initial value of the LicenseUsageId property.</param>
        /// <param name="class">Initial value of the Class property.</param>
        /// <param name="date">Initial value of the Date property.</param>
        /// <param name="units">Initial value of the Units property.</param>
        /// <param name="description">Initial value of the Description property.</param>
        /// <param name="userName">Initial value of the UserName property.</param>
        public static LicenseUsageView2 CreateLicenseUsageView2(global::System.Guid licenseUsageId, global::System.Guid @class, global::System.DateTime date, global::System.Int32 units, global::System.String description, global::System.String userName)
        {
            // Sets only the six key members. The patient fields and Id are not parameters and
            // start as null, so FullName on a fresh object is computed from three null name parts.
            LicenseUsageView2 licenseUsageView2 = new LicenseUsageView2();
            licenseUsageView2.LicenseUsageId = licenseUsageId;
            licenseUsageView2.Class = @class;
            licenseUsageView2.Date = date;
            licenseUsageView2.Units = units;
            licenseUsageView2.Description = description;
            licenseUsageView2.UserName = userName;
            return licenseUsageView2;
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
                // Same key guard as in LicenseUsageView: an equal value skips the hooks and both
                // notifications.
                if (_LicenseUsageId != value)
                {
                    OnLicenseUsageIdChanging(value);
                    ReportPropertyChanging("LicenseUsageId");
                    _LicenseUsageId = StructuralObject.SetValidValue(value, "LicenseUsageId");
                    ReportPropertyChanged("LicenseUsageId");
                    OnLicenseUsageIdChanged();
                }
            }
        }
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
                // Example: assigning the Guid that Class already holds returns at once; a
                // different Guid is stored and reported.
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
                // DateTime equality ignores Kind, so a value with the same ticks is treated as
                // unchanged.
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
                // An Int32 key member with no range check; any value different from the current
                // one is stored and reported.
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
                // String contents are compared, so an equal string from another source does not
                // trigger a change.
                if (_Description != value)
                {
                    OnDescriptionChanging(value);
                    ReportPropertyChanging("Description");
                    // false rejects null, but only a null that replaces a non-null value reaches
                    // this call, because a null that replaces null is stopped by the guard.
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
                // Not a key member, so there is no guard, and null is allowed by the true
                // argument.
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
                    // Non-nullable like Description; the same guard-then-check order applies to
                    // null.
                    _UserName = StructuralObject.SetValidValue(value, false, "UserName");
                    ReportPropertyChanged("UserName");
                    OnUserNameChanged();
                }
            }
        }
        private global::System.String _UserName;
        partial void OnUserNameChanging(global::System.String value);
        partial void OnUserNameChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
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
                // Nullable string; null is accepted and stored.
                _PatientLastName = StructuralObject.SetValidValue(value, true, "PatientLastName");
                ReportPropertyChanged("PatientLastName");
                OnPatientLastNameChanged();
            }
        }
        private global::System.String _PatientLastName;
        partial void OnPatientLastNameChanging(global::System.String value);
        partial void OnPatientLastNameChanged();
        /// <summary>
        /// Implementing declaration for the hook declared on the line above; C# allows a partial
        /// method to be declared and implemented in the same class body. It runs last in the
        /// PatientLastName setter, after ReportPropertyChanged.
        /// </summary>
        partial void OnPatientLastNameChanged()
        {
            // FullName has no setter or backing field, so without this call a binding to it would
            // not learn that its inputs changed. Setting PatientLastName raises PropertyChanged
            // first for PatientLastName and then for FullName.
            OnPropertyChanged("FullName");
        }
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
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
        partial void OnPatientFirstNameChanged();
        /// <summary>
        /// Same pattern as for the last name: the implemented Changed hook runs after the first
        /// name has been stored and reported.
        /// </summary>
        partial void OnPatientFirstNameChanged()
        {
            // Lets a binding to FullName re-read it whenever the first name changes.
            OnPropertyChanged("FullName");
        }
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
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
        partial void OnPatientMiddleNamesChanged();
        /// <summary>
        /// Middle names are the third input to FullName, so this hook is implemented as well.
        /// </summary>
        partial void OnPatientMiddleNamesChanged()
        {
            // Raised after the PatientMiddleNames notification, so listeners see the new middle
            // names before FullName is re-read.
            OnPropertyChanged("FullName");
        }
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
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
                // PatientId is nullable and is not an input to FullName, and its Changed hook is
                // only declared here, so setting it raises no notification for FullName.
                _PatientId = StructuralObject.SetValidValue(value, true, "PatientId");
                ReportPropertyChanged("PatientId");
                OnPatientIdChanged();
            }
        }
        private global::System.String _PatientId;
        partial void OnPatientIdChanging(global::System.String value);
        partial void OnPatientIdChanged();

        #endregion

        /// <summary>
        /// The patient's full name built from first, middle and last names.
        /// </summary>
        public global::System.String FullName
        {
            get
            {
                // Computed on each read and never stored. It has no EdmScalarProperty or
                // DataMember attribute, so the model does not map it and data-contract
                // serialization skips it. The formatting and the meaning of the true argument are
                // up to NameBuilder.
                return NameBuilder.GetFullNameString(PatientFirstName, PatientMiddleNames, PatientLastName, true);
            }
        }

        /// <summary>
        /// A copy of this row as a LicenseUsageView.
        /// </summary>
        public LicenseUsageView LicenseUsageView
        {
            get
            {
                // Each read calls PropertyCopy again with this row as the source. The members the
                // two types share are LicenseUsageId, Class, Date, Units, Description, Id and
                // UserName; the patient fields exist only on this type. Like FullName, this
                // property carries no mapping or DataMember attribute.
                return PropertyCopy<LicenseUsageView>.CopyFrom<LicenseUsageView2>(this, false);
            }
        }

    }
}
