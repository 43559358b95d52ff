/*
 * Defines an Entity Framework entity for a patient record, mapped to the SRPatient type of the
 * MALinkModel conceptual model and also exposed through the ISRPatient interface. Each mapped
 * property keeps its value in a private backing field and wraps every write in
 * ReportPropertyChanging and ReportPropertyChanged, so an attached object context can track
 * changes. The static factory fills the key and the two other non-nullable columns, and every
 * other string column accepts null. SSN is an alias that reads and writes SocialSecurityNumber, so
 * both names share one stored value.
 */
using System;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;
using ralvaTra.Patient.Data.HL7.Interfaces;

namespace ralvaTra.Patient.Data.HL7
{
    /// <summary>
    /// EdmEntityType binds this class to the conceptual model entity, which lets the object context
    /// materialize and track it. DataContract with IsReference keeps shared object references
    /// intact when the entity is serialized with the data contract serializer.
    /// </summary>
    [Serializable]
    [EdmEntityType(NamespaceName = "ralvaTra.Patient.Data.HL7.MALinkModel", Name = "SRPatient")]
    [DataContract(IsReference = true)]
    public class SRPatient : EntityObject, ISRPatient
    {
        /// <summary>
        /// Sets only the values that cannot be left empty: the key LogId, DateOfBirth and Gender.
        /// Because the assignments go through the property setters, a null gender throws here
        /// rather than later at save time.
        /// </summary>
        public static SRPatient CreateSRPatient(int logId, global::System.DateTime dateOfBirth, string gender)
        {
            var sRPatient = new SRPatient
                            {
                                LogId = logId,
                                DateOfBirth = dateOfBirth,
                                Gender = gender
                            };
            return sRPatient;
        }

        #region Primitive Properties

        /// <summary>
        /// LogId is the only key property, and null is not allowed for it.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = true, IsNullable = false)]
        [DataMember]
        public int LogId
        {
            get { return _LogId; }
            set
            {
                // This equality guard appears only on the key. Entity Framework refuses key
                // changes on an attached entity that is already tracked, so skipping equal values
                // means that setting LogId from 5 to 5 does nothing instead of failing.
                if (_LogId != value)
                {
                    // Changing is reported before the field is written and Changed after it, so
                    // the context can record the original value. Reversing this order would lose
                    // that snapshot.
                    ReportPropertyChanging("LogId");
                    _LogId = StructuralObject.SetValidValue(value, "LogId");
                    ReportPropertyChanged("LogId");
                }
            }
        }

        private int _LogId;

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public string PatientID
        {
            get { return _PatientID; }
            set
            {
                // Unlike LogId, non-key setters have no equality check. Assigning the same string
                // again still raises both notifications and, on a tracked entity, marks the
                // property as modified.
                ReportPropertyChanging("PatientID");
                // Passing true to SetValidValue allows null, which matches IsNullable = true on
                // the column mapping.
                _PatientID = StructuralObject.SetValidValue(value, true, "PatientID");
                ReportPropertyChanged("PatientID");
            }
        }

        private string _PatientID;

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public string FirstName
        {
            get { return _FirstName; }
            set
            {
                ReportPropertyChanging("FirstName");
                _FirstName = StructuralObject.SetValidValue(value, true, "FirstName");
                ReportPropertyChanged("FirstName");
            }
        }

        private string _FirstName;

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public string LastName
        {
            get { return _LastName; }
            set
            {
                ReportPropertyChanging("LastName");
                _LastName = StructuralObject.SetValidValue(value, true, "LastName");
                ReportPropertyChanged("LastName");
            }
        }

        private string _LastName;

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public string MiddleNames
        {
            get { return _MiddleNames; }
            set
            {
                ReportPropertyChanging("MiddleNames");
                _MiddleNames = StructuralObject.SetValidValue(value, true, "MiddleNames");
                ReportPropertyChanged("MiddleNames");
            }
        }

        private string _MiddleNames;

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public string MaidenName
        {
            get { return _MaidenName; }
            set
            {
                ReportPropertyChanging("MaidenName");
                _MaidenName = StructuralObject.SetValidValue(value, true, "MaidenName");
                ReportPropertyChanged("MaidenName");
            }
        }

        private string _MaidenName;

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public string Salutation
        {
            get { return _Salutation; }
            set
            {
                ReportPropertyChanging("Salutation");
                _Salutation = StructuralObject.SetValidValue(value, true, "Salutation");
                ReportPropertyChanged("Salutation");
            }
        }

        private string _Salutation;

        /// <summary>
        /// DateOfBirth is a value type, so it can never be null. If neither the factory nor a
        /// caller sets it, it holds default(DateTime), which is midnight on 1 January of year 1.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public global::System.DateTime DateOfBirth
        {
            get { return _DateOfBirth; }
            set
            {
                // There is no guard here either, so writing the same date again still marks the
                // column modified on a tracked entity.
                ReportPropertyChanging("DateOfBirth");
                _DateOfBirth = StructuralObject.SetValidValue(value, "DateOfBirth");
                ReportPropertyChanged("DateOfBirth");
            }
        }

        private global::System.DateTime _DateOfBirth;

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public string Gender
        {
            get { return _Gender; }
            set
            {
                ReportPropertyChanging("Gender");
                // Passing false means a null gender throws a constraint exception at assignment
                // time, in line with IsNullable = false above. An empty string is still accepted.
                _Gender = StructuralObject.SetValidValue(value, false, "Gender");
                ReportPropertyChanged("Gender");
            }
        }

        private string _Gender;

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public string StreetAddress
        {
            get { return _StreetAddress; }
            set
            {
                ReportPropertyChanging("StreetAddress");
                _StreetAddress = StructuralObject.SetValidValue(value, true, "StreetAddress");
                ReportPropertyChanged("StreetAddress");
            }
        }

        private string _StreetAddress;

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public string City
        {
            get { return _City; }
            set
            {
                ReportPropertyChanging("City");
                _City = StructuralObject.SetValidValue(value, true, "City");
                ReportPropertyChanged("City");
            }
        }

        private string _City;

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public string State
        {
            get { return _State; }
            set
            {
                ReportPropertyChanging("State");
                _State = StructuralObject.SetValidValue(value, true, "State");
                ReportPropertyChanged("State");
            }
        }

        private string _State;

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public string Telephone
        {
            get { return _Telephone; }
            set
            {
                ReportPropertyChanging("Telephone");
                _Telephone = StructuralObject.SetValidValue(value, true, "Telephone");
                ReportPropertyChanged("Telephone");
            }
        }

        private string _Telephone;

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public string OfficePhone
        {
            get { return _OfficePhone; }
            set
            {
                ReportPropertyChanging("OfficePhone");
                _OfficePhone = StructuralObject.SetValidValue(value, true, "OfficePhone");
                ReportPropertyChanged("OfficePhone");
            }
        }

        private string _OfficePhone;

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public string Country
        {
            get { return _Country; }
            set
            {
                ReportPropertyChanging("Country");
                _Country = StructuralObject.SetValidValue(value, true, "Country");
                ReportPropertyChanged("Country");
            }
        }

        private string _Country;

        /// <summary>
        /// This column is also reached through the SSN alias further down, so change notifications
        /// for either name report "SocialSecurityNumber".
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public string SocialSecurityNumber
        {
            get { return _SocialSecurityNumber; }
            set
            {
                ReportPropertyChanging("SocialSecurityNumber");
                _SocialSecurityNumber = StructuralObject.SetValidValue(value, true, "SocialSecurityNumber");
                ReportPropertyChanged("SocialSecurityNumber");
            }
        }

        private string _SocialSecurityNumber;

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public string Email
        {
            get { return _Email; }
            set
            {
                ReportPropertyChanging("Email");
                _Email = StructuralObject.SetValidValue(value, true, "Email");
                ReportPropertyChanged("Email");
            }
        }

        private string _Email;

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public string Mobile
        {
            get { return _Mobile; }
            set
            {
                ReportPropertyChanging("Mobile");
                _Mobile = StructuralObject.SetValidValue(value, true, "Mobile");
                ReportPropertyChanged("Mobile");
            }
        }

        private string _Mobile;

        /// <summary>
        /// This is a plain nullable string column here, not a key.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public string MessageControlId
        {
            get { return _MessageControlId; }
            set
            {
                ReportPropertyChanging("MessageControlId");
                _MessageControlId = StructuralObject.SetValidValue(value, true, "MessageControlId");
                ReportPropertyChanged("MessageControlId");
            }
        }

        private string _MessageControlId;

        #endregion

        #region ISRPatient Members

        /// <summary>
        /// SSN has no backing field and no EdmScalarProperty or DataMember attribute, so it is
        /// neither mapped nor serialized on its own. Reads and writes pass straight through
        /// SocialSecurityNumber, including its change notifications.
        /// </summary>
        public string SSN
        {
            get { return SocialSecurityNumber; }
            set { SocialSecurityNumber = value; }
        }

        #endregion

    }
}
