/*
 * Patient entity for an Entity Framework ObjectContext model, extended with the data-entry,
 * validation and synchronization contracts the rest of the program uses on it. Each mapped
 * property setter reports the change to the change tracker. The OnPropertyChanged override uses
 * those reports to keep text copies of Height, Weight and GestationalAge in step with the numbers,
 * while the text setters parse user input back into those numbers. Validation runs through the
 * IDataErrorInfo indexer, which checks values against length and range limits held in private
 * constants, and for the numeric fields checks the typed text against the stored number; Error
 * joins the per-field messages. Explicit IPatientInfo members translate between the nullable
 * entity fields and that interface's plain sentinel values, and CopyFrom fills this entity from
 * any IPatientInfo, which is how the copy constructor works.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Objects.DataClasses;
using System.Data.SqlTypes;
using System.Text;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;
using System.ServiceModel;
using System.ServiceModel.Channels;
using ralvaTra.Patient.Extensions;


using ralvaTra.Localization;

namespace ralvaTra.Patient.Data {
   /// <summary>
   /// There are no comments for ralvaTra.Patient.Data.Patient in the schema.
   /// </summary>
   [EdmEntityTypeAttribute(NamespaceName="ralvaTra.Patient.Data.PatManModel", Name="Patient")]
   [Serializable()]
   [DataContractAttribute(IsReference=true)]
   public class Patient : EntityObject, IPatientInfo, IInfoBase, IValidationInfo, IDataErrorInfo, ITwoWaySyncable, ISyncable {
      /// <summary>
      /// Create a new Patient object.
      /// </summary>
      /// <param name="patientId">Initial value of the PatientId property.</param>
      /// <param name="deleted">Initial value of the Deleted property.</param>
      /// <param name="serverId">Initial value of the ServerId property.</param>
      public static Patient CreatePatient(global::System.Guid patientId, global::System.Boolean deleted, global::System.Guid serverId) {
         // Uses the parameterless constructor, so a patient made here also starts with
         // TranslatedErrorMessages and CanModify true; only the three fields the model marks as
         // not nullable are given values, and the rest start empty.
         Patient patient = new Patient();
         patient.PatientId = patientId;
         patient.Deleted = deleted;
         patient.ServerId = serverId;
         return patient;
      }
      #region Primitive Properties
      
      /// <summary>
      /// Title: 
      /// Id: PatientId
      /// DataType: System.Guid
      /// Is required: True
      /// Is PK: True
      /// Description: 
      /// Copyright: 
      /// </summary>
      [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
      [DataMemberAttribute()]
      public global::System.Guid PatientId
      {
          get
          {
              return _PatientId;
          }
          set
          {
              // Only a real change of key is reported, so assigning the same Guid again, as
              // CopyFrom does when the source has the same id, raises nothing; the change tracker
              // does not accept key edits on entities it already tracks as unchanged.
              if (_PatientId != value)
              {
                  ReportPropertyChanging("PatientId");
                  _PatientId = StructuralObject.SetValidValue(value, "PatientId");
                  ReportPropertyChanged("PatientId");
              }
          }
      }
      private global::System.Guid _PatientId;
    
      /// <summary>
      /// Title: 
      /// Id: Id
      /// DataType: System.String
      /// Is required: False
      /// Is PK: False
      /// Description: 
      /// Copyright: 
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
              // Unlike PatientId, the string setters report a change even when the same text is
              // assigned again. The true argument lets SetValidValue accept null; the length is
              // not enforced here, only reported by the validation indexer.
              ReportPropertyChanging("Id");
              _Id = StructuralObject.SetValidValue(value, true, "Id");
              ReportPropertyChanged("Id");
          }
      }
      private global::System.String _Id;
      /// <summary>
      /// Limit used by the Id rule in _GetErrorMessage, which also rejects a blank or null Id,
      /// making Id the only text field that validation treats as required.
      /// </summary>
      private const uint _idMaxLength = 50; 
    
      /// <summary>
      /// Title: 
      /// Id: LastName
      /// DataType: System.String
      /// Is required: False
      /// Is PK: False
      /// Description: 
      /// Copyright: 
      /// </summary>
      [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
      [DataMemberAttribute()]
      public global::System.String LastName
      {
          get
          {
              return _LastName;
          }
          set
          {
              ReportPropertyChanging("LastName");
              _LastName = StructuralObject.SetValidValue(value, true, "LastName");
              ReportPropertyChanged("LastName");
              // FullName has no setter or field of its own, so each name-part setter raises
              // FullName after its own Changed report to refresh anything bound to the full name.
              OnLastNameChanged();
          }
      }
      private global::System.String _LastName;
      private const uint _lastNameMaxLength = 50; 
      private void OnLastNameChanged()
      {
          // Goes through the override below, which has no branch for FullName and simply forwards
          // the notification to the base class.
          OnPropertyChanged("FullName");
      }
    
      /// <summary>
      /// Title: 
      /// Id: FirstName
      /// DataType: System.String
      /// Is required: False
      /// Is PK: False
      /// Description: 
      /// Copyright: 
      /// </summary>
      [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
      [DataMemberAttribute()]
      public global::System.String FirstName
      {
          get
          {
              return _FirstName;
          }
          set
          {
              ReportPropertyChanging("FirstName");
              _FirstName = StructuralObject.SetValidValue(value, true, "FirstName");
              ReportPropertyChanged("FirstName");
              OnFirstNameChanged();
          }
      }
      private global::System.String _FirstName;
      private const uint _firstNameMaxLength = 50; 
      private void OnFirstNameChanged()
      {
          OnPropertyChanged("FullName");
      }
    
      /// <summary>
      /// Title: 
      /// Id: MiddleNames
      /// DataType: System.String
      /// Is required: False
      /// Is PK: False
      /// Description: 
      /// Copyright: 
      /// </summary>
      [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
      [DataMemberAttribute()]
      public global::System.String MiddleNames
      {
          get
          {
              return _MiddleNames;
          }
          set
          {
              ReportPropertyChanging("MiddleNames");
              _MiddleNames = StructuralObject.SetValidValue(value, true, "MiddleNames");
              ReportPropertyChanged("MiddleNames");
              OnMiddleNamesChanged();
          }
      }
      private global::System.String _MiddleNames;
      private const uint _middleNameMaxLength = 50; 
      private void OnMiddleNamesChanged()
      {
          OnPropertyChanged("FullName");
      }
    
      /// <summary>
      /// Title: 
      /// Id: DateOfBirth
      /// DataType: System.DateTime
      /// Is required: False
      /// Is PK: False
      /// Description: 
      /// Copyright: 
      /// </summary>
      [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
      [DataMemberAttribute()]
      public global::System.DateTime? DateOfBirth
      {
          get
          {
              return _DateOfBirth;
          }
          set
          {
              ReportPropertyChanging("DateOfBirth");
              // The setter accepts any date; the allowed range is only reported by the indexer
              // under DateOfBirth or DOB, and nothing refuses an out-of-range value here.
              _DateOfBirth = StructuralObject.SetValidValue(value, "DateOfBirth");
              ReportPropertyChanged("DateOfBirth");
          }
      }
      private global::System.DateTime? _DateOfBirth;
    
      /// <summary>
      /// Title: 
      /// Id: Height
      /// DataType: System.Single
      /// Is required: False
      /// Is PK: False
      /// Description: 
      /// Copyright: 
      /// </summary>
      [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
      [DataMemberAttribute()]
      public global::System.Single? Height
      {
          get
          {
              return _Height;
          }
          set
          {
              ReportPropertyChanging("Height");
              // The Height report reaches OnPropertyChanged, which rewrites _heightString, so the
              // HeightString text follows a value set from code or by CopyFrom.
              _Height = StructuralObject.SetValidValue(value, "Height");
              ReportPropertyChanged("Height");
          }
      }
      private global::System.Single? _Height;
    
      /// <summary>
      /// Title: 
      /// Id: Weight
      /// DataType: System.Single
      /// Is required: False
      /// Is PK: False
      /// Description: 
      /// Copyright: 
      /// </summary>
      [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
      [DataMemberAttribute()]
      public global::System.Single? Weight
      {
          get
          {
              return _Weight;
          }
          set
          {
              ReportPropertyChanging("Weight");
              // Same as Height: the report refreshes _weightString, and the 0 to 999 range is
              // checked only by the indexer.
              _Weight = StructuralObject.SetValidValue(value, "Weight");
              ReportPropertyChanged("Weight");
          }
      }
      private global::System.Single? _Weight;
    
      /// <summary>
      /// Title: 
      /// Id: StreetAddress
      /// DataType: System.String
      /// Is required: False
      /// Is PK: False
      /// Description: 
      /// Copyright: 
      /// </summary>
      [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
      [DataMemberAttribute()]
      public global::System.String StreetAddress
      {
          get
          {
              return _StreetAddress;
          }
          set
          {
              ReportPropertyChanging("StreetAddress");
              _StreetAddress = StructuralObject.SetValidValue(value, true, "StreetAddress");
              ReportPropertyChanged("StreetAddress");
          }
      }
      private global::System.String _StreetAddress;
    
      /// <summary>
      /// Title: 
      /// Id: City
      /// DataType: System.String
      /// Is required: False
      /// Is PK: False
      /// Description: 
      /// Copyright: 
      /// </summary>
      [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
      [DataMemberAttribute()]
      public global::System.String City
      {
          get
          {
              return _City;
          }
          set
          {
              ReportPropertyChanging("City");
              _City = StructuralObject.SetValidValue(value, true, "City");
              ReportPropertyChanged("City");
          }
      }
      private global::System.String _City;
    
      /// <summary>
      /// Title: 
      /// Id: PostalCode
      /// DataType: System.String
      /// Is required: False
      /// Is PK: False
      /// Description: 
      /// Copyright: 
      /// </summary>
      [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
      [DataMemberAttribute()]
      public global::System.String PostalCode
      {
          get
          {
              return _PostalCode;
          }
          set
          {
              ReportPropertyChanging("PostalCode");
              _PostalCode = StructuralObject.SetValidValue(value, true, "PostalCode");
              ReportPropertyChanged("PostalCode");
          }
      }
      private global::System.String _PostalCode;
    
      /// <summary>
      /// Title: 
      /// Id: Country
      /// DataType: System.String
      /// Is required: False
      /// Is PK: False
      /// Description: 
      /// Copyright: 
      /// </summary>
      [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
      [DataMemberAttribute()]
      public global::System.String Country
      {
          get
          {
              return _Country;
          }
          set
          {
              ReportPropertyChanging("Country");
              _Country = StructuralObject.SetValidValue(value, true, "Country");
              ReportPropertyChanged("Country");
          }
      }
      private global::System.String _Country;
    
      /// <summary>
      /// Title: 
      /// Id: Telephone
      /// DataType: System.String
      /// Is required: False
      /// Is PK: False
      /// Description: 
      /// Copyright: 
      /// </summary>
      [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
      [DataMemberAttribute()]
      public global::System.String Telephone
      {
          get
          {
              return _Telephone;
          }
          set
          {
              ReportPropertyChanging("Telephone");
              _Telephone = StructuralObject.SetValidValue(value, true, "Telephone");
              ReportPropertyChanged("Telephone");
          }
      }
      private global::System.String _Telephone;
    
      /// <summary>
      /// Title: 
      /// Id: Email
      /// DataType: System.String
      /// Is required: False
      /// Is PK: False
      /// Description: 
      /// Copyright: 
      /// </summary>
      [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
      [DataMemberAttribute()]
      public global::System.String Email
      {
          get
          {
              return _Email;
          }
          set
          {
              ReportPropertyChanging("Email");
              // Takes any text; the 50-character limit is reported by the Email rule in the
              // indexer, not enforced by the setter.
              _Email = StructuralObject.SetValidValue(value, true, "Email");
              ReportPropertyChanged("Email");
          }
      }
      private global::System.String _Email;
    
      /// <summary>
      /// Title: 
      /// Id: Deleted
      /// DataType: System.Boolean
      /// Is required: True
      /// Is PK: False
      /// Description: 
      /// Copyright: 
      /// </summary>
      [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
      [DataMemberAttribute()]
      public global::System.Boolean Deleted
      {
          get
          {
              return _Deleted;
          }
          set
          {
              ReportPropertyChanging("Deleted");
              // Set by CreatePatient; CopyFrom leaves it as it is, and none of the validation or
              // comparison members in this class look at it.
              _Deleted = StructuralObject.SetValidValue(value, "Deleted");
              ReportPropertyChanged("Deleted");
          }
      }
      private global::System.Boolean _Deleted;
    
      /// <summary>
      /// Title: 
      /// Id: GenderMale
      /// DataType: System.Boolean
      /// Is required: False
      /// Is PK: False
      /// Description: 
      /// Copyright: 
      /// </summary>
      [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
      [DataMemberAttribute()]
      public global::System.Boolean? GenderMale
      {
          get
          {
              return _GenderMale;
          }
          set
          {
              ReportPropertyChanging("GenderMale");
              // Three states: true, false, or null for not known; the Gender property maps them to
              // GenderEnum.
              _GenderMale = StructuralObject.SetValidValue(value, "GenderMale");
              ReportPropertyChanged("GenderMale");
          }
      }
      private global::System.Boolean? _GenderMale;
    
      /// <summary>
      /// Title: 
      /// Id: SocialSecurityNumber
      /// DataType: System.String
      /// Is required: False
      /// Is PK: False
      /// Description: 
      /// Copyright: 
      /// </summary>
      [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
      [DataMemberAttribute()]
      public global::System.String SocialSecurityNumber
      {
          get
          {
              return _SocialSecurityNumber;
          }
          set
          {
              ReportPropertyChanging("SocialSecurityNumber");
              _SocialSecurityNumber = StructuralObject.SetValidValue(value, true, "SocialSecurityNumber");
              ReportPropertyChanged("SocialSecurityNumber");
          }
      }
      private global::System.String _SocialSecurityNumber;
      private const uint _ssnMaxLength = 50; 
    
      /// <summary>
      /// Title: 
      /// Id: GSM
      /// DataType: System.String
      /// Is required: False
      /// Is PK: False
      /// Description: 
      /// Copyright: 
      /// </summary>
      [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
      [DataMemberAttribute()]
      public global::System.String GSM
      {
          get
          {
              return _GSM;
          }
          set
          {
              ReportPropertyChanging("GSM");
              _GSM = StructuralObject.SetValidValue(value, true, "GSM");
              ReportPropertyChanged("GSM");
          }
      }
      private global::System.String _GSM;
    
      /// <summary>
      /// Title: 
      /// Id: Salutation
      /// DataType: System.String
      /// Is required: False
      /// Is PK: False
      /// Description: 
      /// Copyright: 
      /// </summary>
      [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
      [DataMemberAttribute()]
      public global::System.String Salutation
      {
          get
          {
              return _Salutation;
          }
          set
          {
              ReportPropertyChanging("Salutation");
              _Salutation = StructuralObject.SetValidValue(value, true, "Salutation");
              ReportPropertyChanged("Salutation");
          }
      }
      private global::System.String _Salutation;
      private const uint _salutationMaxLength = 50; 
    
      /// <summary>
      /// Title: 
      /// Id: MaidenName
      /// DataType: System.String
      /// Is required: False
      /// Is PK: False
      /// Description: 
      /// Copyright: 
      /// </summary>
      [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
      [DataMemberAttribute()]
      public global::System.String MaidenName
      {
          get
          {
              return _MaidenName;
          }
          set
          {
              ReportPropertyChanging("MaidenName");
              _MaidenName = StructuralObject.SetValidValue(value, true, "MaidenName");
              ReportPropertyChanged("MaidenName");
          }
      }
      private global::System.String _MaidenName;
    
      /// <summary>
      /// Title: 
      /// Id: MothersMaidenName
      /// DataType: System.String
      /// Is required: False
      /// Is PK: False
      /// Description: 
      /// Copyright: 
      /// </summary>
      [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
      [DataMemberAttribute()]
      public global::System.String MothersMaidenName
      {
          get
          {
              return _MothersMaidenName;
          }
          set
          {
              ReportPropertyChanging("MothersMaidenName");
              _MothersMaidenName = StructuralObject.SetValidValue(value, true, "MothersMaidenName");
              ReportPropertyChanged("MothersMaidenName");
          }
      }
      private global::System.String _MothersMaidenName;
    
      /// <summary>
      /// Title: 
      /// Id: HandDominanceId
      /// DataType: System.Int32
      /// Is required: False
      /// Is PK: False
      /// Description: 
      /// Copyright: 
      /// </summary>
      [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
      [DataMemberAttribute()]
      public global::System.Int32? HandDominanceId
      {
          get
          {
              return _HandDominanceId;
          }
          set
          {
              ReportPropertyChanging("HandDominanceId");
              // Holds the integer value of a HandDominanceEnum; a null is read back as Unknown by
              // both HandDominance and the explicit IPatientInfo member.
              _HandDominanceId = StructuralObject.SetValidValue(value, "HandDominanceId");
              ReportPropertyChanged("HandDominanceId");
          }
      }
      private global::System.Int32? _HandDominanceId;
    
      /// <summary>
      /// Title: 
      /// Id: Notes
      /// DataType: System.String
      /// Is required: False
      /// Is PK: False
      /// Description: 
      /// Copyright: 
      /// </summary>
      [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
      [DataMemberAttribute()]
      public global::System.String Notes
      {
          get
          {
              return _Notes;
          }
          set
          {
              ReportPropertyChanging("Notes");
              _Notes = StructuralObject.SetValidValue(value, true, "Notes");
              ReportPropertyChanged("Notes");
          }
      }
      private global::System.String _Notes;
    
      /// <summary>
      /// Title: 
      /// Id: GestationalAge
      /// DataType: System.Int32
      /// Is required: False
      /// Is PK: False
      /// Description: 
      /// Copyright: 
      /// </summary>
      [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
      [DataMemberAttribute()]
      public global::System.Int32? GestationalAge
      {
          get
          {
              return _GestationalAge;
          }
          set
          {
              ReportPropertyChanging("GestationalAge");
              // Changing the number also resets _gestationalAge_string to its plain integer text
              // through OnPropertyChanged.
              _GestationalAge = StructuralObject.SetValidValue(value, "GestationalAge");
              ReportPropertyChanged("GestationalAge");
          }
      }
      private global::System.Int32? _GestationalAge;
    
      /// <summary>
      /// Title: 
      /// Id: ImageOfPatient
      /// DataType: System.Byte[]
      /// Is required: False
      /// Is PK: False
      /// Description: 
      /// Copyright: 
      /// </summary>
      [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
      [DataMemberAttribute()]
      public global::System.Byte[] ImageOfPatient
      {
          get
          {
              // Read through StructuralObject.GetValidValue, unlike every other property here,
              // which returns its field directly.
              return StructuralObject.GetValidValue(_ImageOfPatient) as global::System.Byte[];
          }
          set
          {
              ReportPropertyChanging("ImageOfPatient");
              _ImageOfPatient = StructuralObject.SetValidValue(value, true, "ImageOfPatient");
              ReportPropertyChanged("ImageOfPatient");
          }
      }
      private global::System.Byte[] _ImageOfPatient;
    
      /// <summary>
      /// Title: 
      /// Id: LastUpdated
      /// DataType: System.DateTime
      /// Is required: False
      /// Is PK: False
      /// Description: 
      /// Copyright: 
      /// </summary>
      [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
      [DataMemberAttribute()]
      public global::System.DateTime? LastUpdated
      {
          get
          {
              return _LastUpdated;
          }
          set
          {
              ReportPropertyChanging("LastUpdated");
              _LastUpdated = StructuralObject.SetValidValue(value, "LastUpdated");
              ReportPropertyChanged("LastUpdated");
          }
      }
      private global::System.DateTime? _LastUpdated;
    
      /// <summary>
      /// Title: 
      /// Id: ServerId
      /// DataType: System.Guid
      /// Is required: True
      /// Is PK: False
      /// Description: 
      /// Copyright: 
      /// </summary>
      [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
      [DataMemberAttribute()]
      public global::System.Guid ServerId
      {
          get
          {
              return _ServerId;
          }
          set
          {
              ReportPropertyChanging("ServerId");
              // Required Guid set by CreatePatient and CopyFrom; nothing in this class compares it
              // with PatientId.
              _ServerId = StructuralObject.SetValidValue(value, "ServerId");
              ReportPropertyChanged("ServerId");
          }
      }
      private global::System.Guid _ServerId;
    
      /// <summary>
      /// Title: 
      /// Id: PatientHistory
      /// DataType: System.String
      /// Is required: False
      /// Is PK: False
      /// Description: 
      /// Copyright: 
      /// </summary>
      [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
      [DataMemberAttribute()]
      public global::System.String PatientHistory
      {
          get
          {
              return _PatientHistory;
          }
          set
          {
              ReportPropertyChanging("PatientHistory");
              // Stored as given; PatientHistoryView shows it after RemoveHtmlTags and writes back
              // into this same property.
              _PatientHistory = StructuralObject.SetValidValue(value, true, "PatientHistory");
              ReportPropertyChanged("PatientHistory");
          }
      }
      private global::System.String _PatientHistory;
      #endregion
      #region Constructors
      public Patient() {
         // DataContract deserialization does not run this constructor, so a deserialized patient
         // keeps TranslatedErrorMessages false, since it is not a data member, while CanModify
         // still reads true through its nullable backing field.
         TranslatedErrorMessages = true ; 
         CanModify = true ;
      }
      public Patient(IPatientInfo info) : this() {
         // this() runs first, so the defaults are in place before CopyFrom assigns every field
         // through the reporting setters; a null info throws inside CopyFrom.
         CopyFrom ( info ) ;
      }
       #endregion
      /// <summary>
      /// Whether to translate error messages or not.
      /// </summary>
      public bool TranslatedErrorMessages { get; set; }

      #region DateoOfBirth Upperlimit
      private static DateTime _minimumDateOfBirth = new DateTime(1900, 1, 1);
      /// <summary>
      /// Computed on each read, so the limit moves with the clock. AddMonths clamps to the end of a
      /// shorter month: on the 31st of a month followed by a 30-day month, the limit is the 30th of
      /// the next month.
      /// </summary>
      private static DateTime _dobUpperLimit {
         // Can't be born in the future.
         // But that's very inconvenient for the operator. Therefore, we allow a month leeway. Enough for any correct DOB...
         get {return DateTime.Today.AddMonths ( 1 ) ; }
      }
      /// <summary>
      /// The earliest value a SQL Server datetime column can hold; a DateOfBirth before it fails
      /// the DateOfBirth rule.
      /// </summary>
      private static DateTime _dobLowerLimit = SqlDateTime.MinValue.Value ; 
      #endregion

      #region Height
      /// <summary>
      /// Raw text behind HeightString. It can differ from Height while the typed text does not
      /// parse or does not round-trip, and the indexer reports that difference as a conversion
      /// error.
      /// </summary>
      private string _heightString;
      /// <summary>
      /// Inclusive bounds checked by the indexer: a Height of exactly 999 passes, 999.5 fails, and
      /// negative values fail.
      /// </summary>
      private const uint _heightMinValue = 0;
      private const uint _heightMaxValue = 999;
      #endregion

      #region Weight
      /// <summary>
      /// Raw text behind WeightString, handled like _heightString, with the same inclusive 0 to 999
      /// bounds below.
      /// </summary>
      private string _weightString;
      private const uint _weightMinValue = 0;
      private const uint _weightMaxValue = 999;
      #endregion

      #region StreetAddress
      private const uint _streetAddressMaxLength = 50;
      #endregion

      #region City
      private const uint _cityMaxLength = 50;
      #endregion

      #region PostalCode
      private const uint _zipMaxLength = 50;
      #endregion

      #region Telephone
      private const uint _telephoneMaxLength = 50;
      #endregion

      #region GSM
      private const uint _gsmMaxLength = 50;
      #endregion

      #region Email
      private const uint _emailMaxLength = 50;
      #endregion

      #region Notes
      /// <summary>
      /// Much larger than the 50-character limits of the other text fields; the Notes message
      /// prints it with the {0:d0} format.
      /// </summary>
      private const uint _notesMaxLength = 100000;
      #endregion

      #region GestationalAge
      /// <summary>
      /// Text copy of GestationalAge, kept by the same scheme as _heightString but filled with
      /// plain ToString() instead of the "g" format.
      /// </summary>
      private string _gestationalAge_string;
      #endregion
      
      #region OnPropertyChanged
      /// <summary>
      /// Reported changes of mapped properties arrive here through ReportPropertyChanged, so this
      /// is the single place where the numeric values rewrite their text copies; a successful parse
      /// in a text setter therefore ends with the copy holding normalized text.
      /// </summary>
      protected override void OnPropertyChanged(string property) {
         if (property == "Height") {
            // Uses the "g" format of the current culture, which must match what HeightString
            // accepts; with a dot as separator, 172.5 gives "172.5" and 180 gives "180".
            _heightString = Height.HasValue ? Height.Value.ToString("g") : null;
         }
         else if (property == "Weight") {
            _weightString = Weight.HasValue ? Weight.Value.ToString("g") : null;
         }
         else if (property == "GestationalAge") {
            _gestationalAge_string = GestationalAge.HasValue ? GestationalAge.Value.ToString() : null;
         }

         // Forwarded on every path; skipping it would stop PropertyChanged for all properties,
         // including FullName and the text copies.
         base.OnPropertyChanged(property);
      } 
      #endregion
      #region HasSearchFilter
      public bool HasSearchFilter {
         get {
            // True when any listed name, id or address field has non-blank text or a DateOfBirth
            // is set; PostalCode, Email, GSM and the numeric fields do not count, so a patient
            // with only an Email yields false.
            return !(string.IsNullOrWhiteSpace(Id)
               && string.IsNullOrWhiteSpace(LastName)
               && string.IsNullOrWhiteSpace(FirstName)
               && string.IsNullOrWhiteSpace(MiddleNames)
               && string.IsNullOrWhiteSpace(SocialSecurityNumber)
               && string.IsNullOrWhiteSpace(StreetAddress)
               && string.IsNullOrWhiteSpace(City)
               && string.IsNullOrWhiteSpace(Country)
               && string.IsNullOrWhiteSpace(Telephone)
               && !DateOfBirth.HasValue);
         }
      }
      #endregion
      #region FullName

      public string FullName
      {
          get {
             // Formatting is left to NameBuilder; the three name parts are passed as stored,
             // including null.
             return NameBuilder.GetFullNameString(FirstName, MiddleNames, LastName, true);
          }
      }
      #endregion
      /// <summary>
      /// Returns a short age text: weeks ("wo") under six months, months ("mo") under two years,
      /// whole years ("yo") otherwise, and an empty string when there is no DateOfBirth, the date
      /// is DateTime.MinValue, or the date lies before the birth.
      /// </summary>
      public string GetAgeAtDate(DateTime date) {
         if (DateOfBirth != null
               && date != DateTime.MinValue
               && DateOfBirth <= date) {

            // Elapsed days, including fractions from the time of day, divided by 7 and floored: 13
            // days give 1 week and 14 give 2.
            int weeksAsAge = (int)Math.Floor((date.Subtract(DateOfBirth.Value).TotalDays) / 7.0f);
            
            // Month difference wrapped into 0..11: when the target month comes earlier in the
            // year, 12 is added, so birth month 11 and target month 2 give 2 - (11 - 12) = 3.
            int monthsFromBirthMomentInTime = (date.Month >= DateOfBirth.Value.Month
               ? date.Month - DateOfBirth.Value.Month
               : date.Month - (DateOfBirth.Value.Month - 12));
            // A month counts only once the birth day-of-month is reached: day 10 against a birth
            // day of 15 removes one month, and a resulting -1 (same month, earlier day) wraps to
            // 11 below.
            if (date.Day < DateOfBirth.Value.Day) {
               monthsFromBirthMomentInTime -= 1;
            }
            if (monthsFromBirthMomentInTime < 0) {
               monthsFromBirthMomentInTime = 12 + monthsFromBirthMomentInTime;
            }

            // Whole years: the calendar difference, less one when the birthday has not come round
            // yet this year, by month or, within the birth month, by day.
            int yearsAsAge = date.Year - DateOfBirth.Value.Year;
            if (date.Month < DateOfBirth.Value.Month)
               yearsAsAge--;
            else if (date.Month == DateOfBirth.Value.Month) {
               if (date.Day < DateOfBirth.Value.Day) {
                  yearsAsAge--;
               }
            }

            // This is a bit tricky: We can have 12 months, but the year has not changed yet. That's why accumulate the difference between those dates
            monthsFromBirthMomentInTime += yearsAsAge * 12;  
            // Here the counter holds total completed months, the wrapped months plus 12 per whole
            // year. Example: birth month 11 day 20, target two calendar years later in month 2 day
            // 25 gives years 2 - 1 = 1 and months 3 + 12 = 15, so "15 mo".
            if (yearsAsAge == 0) {
               // Under six completed months the age is given in weeks: birth month 3 day 15 and
               // target month 5 day 10 of the same year give 1 month and 56 days, so "8 wo".
               if (monthsFromBirthMomentInTime < 6) {                  
                  return weeksAsAge.ToString() + " wo";
               } 
            }
            // Reached for six to 23 completed months, including year zero with 6 to 11 months.
            if (yearsAsAge < 2)
               return monthsFromBirthMomentInTime.ToString() + " mo";

            return yearsAsAge.ToString() + " yo";
         }

         // Also returned for a birth later than the given date, instead of a negative age.
         return string.Empty;         
      }

      #region HeightString
      public string HeightString
      {
         get { return _heightString; }
         set
         {
            // The raw text is stored first, even when it will not parse, so the typed input stays
            // visible and the indexer can compare it with Height.
            _heightString = value;

            // Null or empty text clears Height; whitespace is not empty here, fails the parse, and
            // leaves a conversion error.
            if (string.IsNullOrEmpty(value)) {
               Height = null;
            } else {
               float numValue;
               // Parsing uses the current culture. The number is taken only when formatting it
               // with "g" gives back exactly the typed text, so "1.80" or "0180" leave Height
               // unchanged and report a conversion error, while "1.8" is accepted.
               if (float.TryParse(value, out numValue)) {
                  if (_heightString == numValue.ToString("g")) {
                     // Setting Height reports Height, and OnPropertyChanged then writes the same
                     // normalized text back into _heightString.
                     Height = numValue;
                  }
               }
            }
            // Raised last, after any Height notification, so HeightString listeners see the final
            // text.
            OnPropertyChanged("HeightString");
         }
      }
      #endregion HeightString

      #region WeightString
      public string WeightString
      {
         get {
            return _weightString;   
         }
         set
         {            
            // Same scheme as HeightString: keep the raw text, clear on empty, and accept only a
            // parse that round-trips through "g"; otherwise Weight keeps its previous value and
            // the indexer reports the difference.
            _weightString = value;
            
            if (string.IsNullOrEmpty(value)) {
               Weight = null;
            }
            else {
               float numValue;
               if (float.TryParse(value, out numValue)) {
                  if( _weightString == numValue.ToString("g")){
                     Weight = numValue;
                  }
               }
            }
            OnPropertyChanged ( "WeightString" ) ;
         }
      }
      #endregion WeightString

      #region GestationalAge_string
      public string GestationalAge_string
      {
         get { return _gestationalAge_string; }
         set
         {
            _gestationalAge_string = value;
            
            if (string.IsNullOrEmpty(value)) {
               GestationalAge = null;
            }
            else {
               int numValue;
               // No round-trip check here: "007" parses to 7, and the GestationalAge report then
               // rewrites the text as "7". Text that does not parse leaves GestationalAge as it
               // was and shows as a conversion error; the 0 to 99 range is only checked by the
               // indexer.
               if (int.TryParse(value, out numValue)) {
                  GestationalAge = numValue;
               }
            }
            OnPropertyChanged ( "GestationalAge_string" ) ;
         }
      }
      #endregion GestationalAge_string

      #region HandDominance
      public HandDominanceEnum HandDominance {
         get { 
            // Reading with no stored value writes Unknown through the setter below, so the first
            // read on an unset patient changes HandDominanceId and raises its change reports;
            // after that the cast below has a value.
            if (!HandDominanceId.HasValue) {
               // We assume if Hand Dominance is null, it is "Unknown"
               HandDominance = HandDominanceEnum.Unknown;
            }
            return (HandDominanceEnum)HandDominanceId.Value; 
         }
         set {
            // Writes only when the stored value is missing or different, then raises HandDominance
            // after HandDominanceId's own reports.
            if (HandDominanceId == null || (int)value != HandDominanceId.Value) {
               HandDominanceId = (int) value;
               OnPropertyChanged ( "HandDominance" ) ;
            }
         }
      }
      #endregion
      #region Gender
      public GenderEnum Gender {
         get { 
            // Null maps to Unknown, true to Male and false to Female.
            if (!GenderMale.HasValue)
            {
                return GenderEnum.Unknown;   
            }
            else if (GenderMale.Value) {
               return GenderEnum.Male;
            }
            else
            {
                return GenderEnum.Female;   
            }           
         }
         set {
            // Unknown stores null; any other value stores whether it equals Male, so every member
            // other than Male and Unknown is stored as false and reads back as Female.
            if (value == GenderEnum.Unknown)
            {
                GenderMale = null;
            }
            else
            {
                GenderMale = (value == GenderEnum.Male);
            }
            // Raised on every assignment, even when the stored value did not change.
            OnPropertyChanged ( "Gender" ) ;
         }
      }
      #endregion

      #region Implicit functions
      /// <summary>
      /// The explicit IPatientInfo members use plain value types with sentinels and read and write
      /// the backing fields directly, so their writes skip the change reports, change tracking and
      /// the text copies; DateTime.MinValue stands for no date in both directions.
      /// </summary>
      DateTime IPatientInfo.DateOfBirth {
         get { return _DateOfBirth.GetValueOrDefault(DateTime.MinValue); }
         set { if ( value != DateTime.MinValue ) _DateOfBirth = value ; else _DateOfBirth = null ; }
      }

      int IPatientInfo.GestationalAge
      {
         get { return _GestationalAge.GetValueOrDefault(0); }
         // A 0 written through the interface is ignored and the previous value stays; the getter
         // also gives 0 for null, so the interface cannot tell null from 0.
         set { if ( value != 0 ) _GestationalAge = value ; }
      }

      int IPatientInfo.HandDominanceId
      {
         // A null is reported as the integer value of HandDominanceEnum.Unknown, the same result
         // as the HandDominance getter.
         get { return _HandDominanceId.GetValueOrDefault((int)HandDominanceEnum.Unknown); }
         set { _HandDominanceId = value; }
      }

      double IPatientInfo.Height
      {
         get { return _Height.GetValueOrDefault(0); }
         // The double is narrowed to float, losing any precision float cannot hold; the getter
         // gives 0 for no value, as does Weight below.
         set { _Height = (float)value; }
      }

      double IPatientInfo.Weight
      {
         get { return _Weight.GetValueOrDefault(0); }
         set { _Weight = (float)value; }
      }
      #endregion

      /// <summary>
      /// Assigns through the public entity properties, so each assignment is reported to the change
      /// tracker and refreshes FullName and the text copies; a null argument throws on the first
      /// assignment.
      /// </summary>
      public void CopyFrom(IPatientInfo patient) {
         PatientId = patient.PatientId ; 
         Id = patient.Id;
         LastName = patient.LastName;
         FirstName = patient.FirstName;
         MiddleNames = patient.MiddleNames;
         // A DateOfBirth earlier than the SQL Server datetime minimum, including the
         // DateTime.MinValue sentinel, is skipped and the current DateOfBirth is kept, not
         // cleared.
         if ( patient.DateOfBirth >= SqlDateTime.MinValue.Value )
            DateOfBirth = patient.DateOfBirth;
         // Zero or negative heights and weights are skipped too, keeping the current values; 0 is
         // what the interface returns for no value.
         if ( patient.Height > 0 )
            Height = ( float ) patient.Height;
         if ( patient.Weight > 0 )
            Weight = ( float ) patient.Weight ;
         StreetAddress = patient.StreetAddress;
         City = patient.City;
         PostalCode = patient.PostalCode;
         Country = patient.Country;
         Telephone = patient.Telephone;
         Email = patient.Email;
         GenderMale = patient.GenderMale;
         SocialSecurityNumber = patient.SocialSecurityNumber;
         GSM = patient.GSM;
         Salutation = patient.Salutation;
         MothersMaidenName = patient.MothersMaidenName;
         // When the source is a Patient, its null hand dominance arrives as Unknown's integer and
         // is stored as that value, not as null.
         HandDominanceId = patient.HandDominanceId;
         Notes = patient.Notes;
         // A missing gestational age arrives as 0 and is stored as 0 rather than null, because
         // this assigns the class property, not the explicit member that ignores 0.
         GestationalAge = patient.GestationalAge;
         ImageOfPatient = patient.ImageOfPatient;
         PatientHistory = patient.PatientHistory;
         ServerId = patient.ServerId ; 
         LastUpdated = patient.LastUpdated ; 
      }
      #region IPatientInfo Members

      public Guid InfoType {
          // Type tag taken from ExtensionInfoTypes, the same for every patient.
          get { return ExtensionInfoTypes.PatientInfo ; }
      }

      public string UniqueId {
         // Key as Guid.ToString() text, the hyphenated lower-case form; ISyncable.UniqueId below
         // gives the same key as a Guid.
         get { return PatientId.ToString() ; }         
      }

      #endregion
      #region PatientHistoryView

      public string PatientHistoryView {
         // Getter passes PatientHistory through PatientInfo.RemoveHtmlTags; the setter stores the
         // given text into PatientHistory unchanged, so whatever is written here is what gets
         // persisted.
         get { return PatientInfo.RemoveHtmlTags(PatientHistory) ; }
         set {PatientHistory = value ; }
      }
      #endregion

      #region IDataErrorInfo Members

      /// <summary>
      /// Joins the non-empty per-field messages, one per line, in a fixed order from the id fields
      /// to Notes; a patient with no problems yields an empty string. Each field's rule runs twice,
      /// once for the length test and once for the appended text.
      /// </summary>
      public string Error {
         get {
             StringBuilder st = new StringBuilder();
             if (this["Id"].Length > 0)
             {
                 st.AppendLine(this["Id"]);
             }
             if (this["SocialSecurityNumber"].Length > 0)
             {
                 st.AppendLine(this["SocialSecurityNumber"]);
             }
             if (this["Salutation"].Length > 0)
             {
                 st.AppendLine(this["Salutation"]);
             }
             if (this["LastName"].Length > 0)
             {
                 st.AppendLine(this["LastName"]);
             }
             if (this["FirstName"].Length > 0)
             {
                 st.AppendLine(this["FirstName"]);
             }
             if (this["MiddleNames"].Length > 0)
             {
                 st.AppendLine(this["MiddleNames"]);
             }
             if (this["DateOfBirth"].Length > 0)
             {
                 // The DateOfBirth rule reads the moving upper limit, so a date too far ahead
                 // today can pass on a later day.
                 st.AppendLine(this["DateOfBirth"]);
             }
             if (this["Height"].Length > 0)
             {
                 st.AppendLine(this["Height"]);
             }
             if (this["Weight"].Length > 0)
             {
                 st.AppendLine( this["Weight"]);
             }
             if (this["GestationalAge"].Length > 0)
             {
                 st.AppendLine(this["GestationalAge"]);
             }
             if (this["StreetAddress"].Length > 0)
             {
                 st.AppendLine(this["StreetAddress"]);
             }
             if (this["City"].Length > 0)
             {
                 st.AppendLine(this["City"]);
             }
             if (this["PostalCode"].Length > 0)
             {
                 st.AppendLine(this["PostalCode"]);
             }
             if (this["Telephone"].Length > 0)
             {
                 st.AppendLine(this["Telephone"]);
             }
             if (this["GSM"].Length > 0)
             {
                 st.AppendLine(this["GSM"]);
             }
             if (this["Email"].Length > 0)
             {
                 st.AppendLine(this["Email"]);
             }
             if (this["Notes"].Length > 0)
             {
                 st.AppendLine(this["Notes"]);
             }            
             return st.ToString();
         }
      }

      public bool CanModify {
         // A null backing value reads as true, which also covers serialized data that carries no
         // value for the flag.
         get { return _canModify.HasValue ? _canModify.Value : true; }
         set { _canModify = value; }
      }
      /// <summary>
      /// Marked as a data member so the flag travels with the data contract, although the public
      /// property is not marked.
      /// </summary>
      [DataMember]
      bool? _canModify;

      public string this[ string columnName ] {
         // Per-property validation for bindings; returns an empty string both for valid values and
         // for names that have no rule.
         get { return _GetErrorMessage ( columnName ) ; }
      }

      /// <summary>
      /// One branch per property name, with DOB as another name for DateOfBirth and the text-copy
      /// names for Height, Weight and GestationalAge. Messages come from the localized Strings
      /// resources when TranslatedErrorMessages is true, otherwise from the English format beside
      /// them, filled with the limit or the offending text.
      /// </summary>
      string _GetErrorMessage ( string columnName ) {
         string errorMessage = string.Empty;
         string format;
         if ( columnName == "Id" ) {
            // Id is required: null, empty or whitespace fails, and so does a length over 50, such
            // as 51 characters.
            if ( string.IsNullOrWhiteSpace ( Id ) || Id.Length > _idMaxLength ) {
               if ( TranslatedErrorMessages )
                  format = Strings.InvalidPatientIdString;
               else format = "The patient id must be specified and cannot exceed {0} characters" ;
               errorMessage = string.Format ( format, _idMaxLength ) ;
            }
         }
         else if ( columnName == "SocialSecurityNumber" ) {
            // Optional text fields fail only on length; null passes, and the same holds for every
            // text rule below.
            if ( SocialSecurityNumber != null && SocialSecurityNumber.Length > _ssnMaxLength ) {
               if ( TranslatedErrorMessages )
                  format = Strings.InvalidPatientSSNString;
               else format = "The social security number cannot exceed {0} characters" ;
               errorMessage = string.Format ( format, _ssnMaxLength);
            }
         }
         else if ( columnName == "Salutation" ) {
            if ( Salutation != null && Salutation.Length > _salutationMaxLength ) {
               if ( TranslatedErrorMessages )
                  format = Strings.InvalidPatientSalutationString;
               else format = "The salutation cannot exceed {0} characters" ;
               errorMessage = string.Format ( format, _salutationMaxLength);
            }
         }
         else if ( columnName == "LastName" ) {
            if ( LastName != null && LastName.Length > _lastNameMaxLength) { 
               if ( TranslatedErrorMessages )
                  format = Strings.InvalidPatientLastNameString;
               else format = "The last name cannot exceed {0} characters" ;
               errorMessage = string.Format ( format, _lastNameMaxLength);
            }
         }
         else if ( columnName == "FirstName" ) {
            if ( FirstName != null && FirstName.Length > _firstNameMaxLength) { 
               if ( TranslatedErrorMessages )
                  format = Strings.InvalidPatientFirstNameString;
               else format = "The first name cannot exceed {0} characters" ;
               errorMessage = string.Format ( format, _firstNameMaxLength);
            }
         }
         else if ( columnName == "MiddleNames" ) {
            if ( MiddleNames != null && MiddleNames.Length > _middleNameMaxLength) { 
               if ( TranslatedErrorMessages )
                  format = Strings.InvalidPatientMiddleNameString;
               else format = "The middle name cannot exceed {0} characters" ;
               errorMessage = string.Format ( format, _middleNameMaxLength);
            }
         }
         else if ( columnName == "DateOfBirth" || columnName == "DOB" ) {
            // No date passes. Otherwise a date below the SQL Server datetime minimum or above
            // today plus one month fails, and the message shows the limit that was crossed.
            if ( DateOfBirth != null ) {
               if ( DateOfBirth < _dobLowerLimit ) {
                  if ( TranslatedErrorMessages )
                     format = Strings.InvalidPatientDOBTooSmallString;
                  else
                     format = "The date of birth must be greater than {0}";
                  errorMessage = string.Format ( format, _dobLowerLimit ) ;
               } else if ( DateOfBirth > _dobUpperLimit ) {
                  if ( TranslatedErrorMessages )
                     format = Strings.InvalidPatientDOBTooLargeString;
                  else
                     format = "The date of birth can't exceed one month from today ({0})";
                  errorMessage = string.Format ( format, _dobUpperLimit ) ;
               }
            }
         }
         else if ( columnName == "Height" || columnName == "HeightString") {
            // The conversion check comes first: it fails when only one of number and text is set,
            // or when both are set but the number's "g" text differs from the typed text, such as
            // Height 1.8 with text "1.80". Only a consistent pair reaches the range checks.
            if( ( Height != null || _heightString != null )
                  && ( Height == null ||Height.Value.ToString("g") != _heightString)) {            
               if ( TranslatedErrorMessages )
                  format = Strings.CannotConvertValueString;
               else format = "Cannot convert the value '{0}'"  ;
               errorMessage = string.Format(format, _heightString);
            }
            else if ( Height < _heightMinValue ) {
               if ( TranslatedErrorMessages )
                  format = Strings.InvalidPatientHeightTooSmallString;
               else format = "The height must be greater than or equal to {0}" ;
               errorMessage = string.Format(format, _heightMinValue);
            }
            else if ( Height > _heightMaxValue) {
               if ( TranslatedErrorMessages )
                  format = Strings.InvalidPatientHeightTooLargeString;
               else format = "The height must be less than {0}" ;
               errorMessage = string.Format ( format, _heightMaxValue) ;   
            }            
         }

         else if ( columnName == "Weight" || columnName == "WeightString") {
            // Same order as Height, conversion check first and then the inclusive 0 to 999 range.
            if( (Weight != null || _weightString != null)
               && (Weight == null || Weight.Value.ToString("g") != _weightString)) {
               if ( TranslatedErrorMessages )
                  format = Strings.CannotConvertValueString;
               else format = "Cannot convert the value '{0}'";
               errorMessage = string.Format(format, _weightString);
            }
            else if ( Weight < _weightMinValue ) {
               if ( TranslatedErrorMessages )
                  format = Strings.InvalidPatientWeightTooSmallString;
               else format = "The weight must be greater than or equal to {0}" ;
               errorMessage = string.Format(format, _weightMinValue);
            }
            else if ( Weight > _weightMaxValue) {
               if ( TranslatedErrorMessages )
                  format = Strings.InvalidPatientWeightTooLargeString;
               else format = "The weight must be less than {0}" ;
               errorMessage = string.Format(format, _weightMaxValue);   
            }
         }
         else if ( columnName == "GestationalAge" || columnName == "GestationalAge_string") {
            // Compared with the plain integer text: text with no number, or a number whose text
            // differs, such as 7 against "007" before it is normalized, fails as a conversion
            // error.
            if ( (GestationalAge == null && _gestationalAge_string != null)
                 || ( GestationalAge != null && GestationalAge.Value.ToString() != _gestationalAge_string ) ) {
               if ( TranslatedErrorMessages )
                  format = Strings.CannotConvertValueString;
               else format = "Cannot convert the value '{0}'";
               errorMessage = string.Format(format, _gestationalAge_string);
            }
            else if( GestationalAge != null)  {
               // Inclusive 0 to 99; this message is a fixed English string whatever
               // TranslatedErrorMessages says.
               if ( GestationalAge.Value < 0 || GestationalAge.Value > 99 ) {
                  errorMessage = "The GestationalAge must be a number between 0 and 99";
               }
            }
         }
         else if ( columnName == "StreetAddress" ) {
            if ( StreetAddress != null && StreetAddress.Length > _streetAddressMaxLength) { 
               if ( TranslatedErrorMessages )
                  format = Strings.InvalidPatientStreetAddressString;
               else format = "The street address cannot exceed {0} characters" ;
               errorMessage = string.Format ( format, _streetAddressMaxLength);
            }
         }
         else if ( columnName == "City" ) {
            if ( City != null && City.Length > _cityMaxLength) { 
               if ( TranslatedErrorMessages )
                  format = Strings.InvalidPatientCityString;
               else format = "The city cannot exceed {0} characters" ;
               errorMessage = string.Format ( format, _cityMaxLength);
            }
         }
         else if ( columnName == "PostalCode" ) {
            if ( PostalCode != null && PostalCode.Length > _zipMaxLength) { 
               if ( TranslatedErrorMessages )
                  format = Strings.InvalidPatientZipString;
               else format = "The zip/post code cannot exceed {0} characters" ;
               errorMessage = string.Format ( format, _zipMaxLength);
            }
         }
         else if ( columnName == "Telephone" ) {
            if ( Telephone != null && Telephone.Length > _telephoneMaxLength) { 
               if ( TranslatedErrorMessages )
                  format = Strings.InvalidPatientTelephoneString;
               else format = "The telephone cannot exceed {0} characters" ;
               errorMessage = string.Format ( format, _telephoneMaxLength);
            }
         }
         else if ( columnName == "GSM" ) {
            if ( GSM != null && GSM.Length > _gsmMaxLength) { 
               if ( TranslatedErrorMessages )
                  format = Strings.InvalidPatientMobilePhoneString;
               else format = "The mobile phone cannot exceed {0} characters" ;
               errorMessage = string.Format ( format, _gsmMaxLength);
            }
         }
         else if ( columnName == "Email" ) {
            if ( Email != null && Email.Length > _emailMaxLength) { 
               if ( TranslatedErrorMessages )
                  format = Strings.InvalidPatientEmailString;
               else format = "The email cannot exceed {0} characters" ;
               errorMessage = string.Format ( format, _emailMaxLength);
            }
         }
         else if ( columnName == "Notes" ) {
            // Notes allow up to 100000 characters; {0:d0} prints that limit as plain digits.
            if ( Notes != null && Notes.Length > _notesMaxLength) { 
               if ( TranslatedErrorMessages )
                  format = Strings.InvalidPatientNotesString;
               else format = "The notes cannot exceed {0:d0} characters" ;
               errorMessage = string.Format ( format, _notesMaxLength);
            }
         }
         // Empty when the property passes or has no rule here, for example Country or MaidenName.
         return errorMessage ;
      }

      #endregion

      #region QuickPatientId
      public static Guid QuickPatientId {
         get {
            // Builds a new Guid from the same fixed text on each read, so every read compares
            // equal to every other.
            return new Guid ("9D380CED-389C-49F4-B124-96B83D5E9FE5");
         }
      }
      #endregion 
      #region ITwoWaySyncable Members

      /// <summary>
      /// Synchronization sees the entity key as a Guid; the key cannot be replaced through this
      /// interface, so the setter throws NotSupportedException.
      /// </summary>
      Guid ISyncable.UniqueId { get { return PatientId; } set { throw new NotSupportedException ( ) ; } }
      #endregion

      #region HasSameIdentityProperties
      public bool HasSameIdentityProperties ( Patient other ) {
         // Compares the key and the fields that identify a person, namely the ids, salutation,
         // names and birth date, and ignores address, contact and body data. String equality is
         // ordinal and case-sensitive, so "ab" and "AB" differ and null only equals null; a null
         // other throws.
         return PatientId == other.PatientId
            && Id == other.Id 
            && SocialSecurityNumber == other.SocialSecurityNumber 
            && Salutation == other.Salutation 
            && LastName == other.LastName 
            && FirstName == other.FirstName 
            && MiddleNames == other.MiddleNames
            && ((DateOfBirth == null && other.DateOfBirth == null) 
                  || ( DateOfBirth != null && other.DateOfBirth != null && DateOfBirth == other.DateOfBirth)) ; 

      }
      #endregion
       
   }
}
