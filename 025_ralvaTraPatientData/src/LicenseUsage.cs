/*
 * Maps one row of the LicenseUsage entity type in the PatManModel conceptual model onto an Entity
 * Framework EntityObject, so an ObjectContext can load, track and save it, and binary or
 * data-contract serialization can carry it with object references kept. CreateLicenseUsage fills
 * the eight non-nullable members, and every other member stays null until a caller sets it. Each
 * property setter runs the same sequence: a partial Changing hook, ReportPropertyChanging, storing
 * the value returned by StructuralObject.SetValidValue in a private backing field,
 * ReportPropertyChanged, then a partial Changed hook. Only the key setter, LicenseUsageId, skips
 * that whole sequence when the new value equals the current one.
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
    [EdmEntityTypeAttribute(NamespaceName="ralvaTra.Patient.Data.PatManModel", Name="LicenseUsage")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public partial class LicenseUsage : EntityObject
    {
        #region Factory Method
    
        /// <summary>
        /// Create a new LicenseUsage object.
        /// </summary>
        /// <param name="licenseUsageId">Initial value of the LicenseUsageId property.</param>
        /// <param name="examId">Initial value of the ExamId property.</param>
        /// <param name="class">Initial value of the Class property.</param>
        /// <param name="userId">Initial value of the UserId property.</param>
        /// <param name="date">Initial value of the Date property.</param>
        /// <param name="units">Initial value of the Units property.</param>
        /// <param name="description">Initial value of the Description property.</param>
        /// <param name="charged">Initial value of the Charged property.</param>
        public static LicenseUsage CreateLicenseUsage(global::System.Guid licenseUsageId, global::System.Guid examId, global::System.Guid @class, global::System.Guid userId, global::System.DateTime date, global::System.Int32 units, global::System.String description, global::System.Boolean charged)
        {
            // Builds the entity through its public setters rather than by writing the fields, so
            // each initial value goes through the same SetValidValue call and the same change
            // notifications as a later assignment would. Only the eight members that the model
            // marks non-nullable are parameters. SiteId, ExamTotalHours, ChannelCount, HasVideo,
            // ExamSize, DateOfExam, ArchiveOverdueDays, BedId and the six nullable strings are
            // left at null.
            LicenseUsage licenseUsage = new LicenseUsage();
            licenseUsage.LicenseUsageId = licenseUsageId;
            licenseUsage.ExamId = examId;
            // The parameter is spelled @class because class is a C# keyword; the @ only escapes
            // the identifier, and the Guid is passed unchanged to the Class property.
            licenseUsage.Class = @class;
            licenseUsage.UserId = userId;
            licenseUsage.Date = date;
            licenseUsage.Units = units;
            // The Description setter passes false for nullability to SetValidValue, so a null
            // description throws here, inside the factory, and no LicenseUsage is returned. An
            // empty string is not null and is accepted.
            licenseUsage.Description = description;
            licenseUsage.Charged = charged;
            // Nothing in this method adds the object to an ObjectContext, so the entity is
            // returned detached.
            return licenseUsage;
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
                // This equality guard exists only on the key property. Assigning the key its
                // current value, for example the same Guid twice, returns without calling either
                // hook or raising any notification. The non-key setters below have no such guard
                // and report even an unchanged value.
                if (_LicenseUsageId != value)
                {
                    // Partial hook that another part of this partial class can implement to
                    // inspect the incoming value before it is stored. If no part implements it,
                    // the call does nothing.
                    OnLicenseUsageIdChanging(value);
                    // Notifies the change tracker and any PropertyChanging listeners before the
                    // field is overwritten, while the old value can still be read. It is paired
                    // with the ReportPropertyChanged call two steps later, and both name the same
                    // property.
                    ReportPropertyChanging("LicenseUsageId");
                    // SetValidValue returns the value to store, and the property name is passed so
                    // that any validation error it raises can name the property. The field is
                    // written only with the returned value.
                    _LicenseUsageId = StructuralObject.SetValidValue(value, "LicenseUsageId");
                    // Reports the completed change now that the field holds the new value, which
                    // also raises PropertyChanged for data-bound listeners.
                    ReportPropertyChanged("LicenseUsageId");
                    // Runs last, so an implementation of this hook sees the new value already
                    // stored and already reported.
                    OnLicenseUsageIdChanged();
                }
            }
        }
        /// <summary>
        /// Backing field for the entity key. It is Guid.Empty until the factory or the setter
        /// assigns a value, and in this file the setter is the only code that writes it.
        /// </summary>
        private global::System.Guid _LicenseUsageId;
        /// <summary>
        /// Each property has a Changing and a Changed hook declared without a body. Any part of the
        /// partial class can supply bodies to add checks or side effects for a single property
        /// without editing the setters.
        /// </summary>
        partial void OnLicenseUsageIdChanging(global::System.Guid value);
        partial void OnLicenseUsageIdChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid ExamId
        {
            get
            {
                return _ExamId;
            }
            set
            {
                // Unlike the key, this setter has no equality check: writing the current ExamId
                // again still runs both hooks and both notifications.
                OnExamIdChanging(value);
                ReportPropertyChanging("ExamId");
                _ExamId = StructuralObject.SetValidValue(value, "ExamId");
                ReportPropertyChanged("ExamId");
                OnExamIdChanged();
            }
        }
        /// <summary>
        /// ExamId is a non-nullable Guid, so an unset value reads as Guid.Empty rather than null.
        /// </summary>
        private global::System.Guid _ExamId;
        partial void OnExamIdChanging(global::System.Guid value);
        partial void OnExamIdChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid Class
        {
            get
            {
                return _Class;
            }
            set
            {
                OnClassChanging(value);
                ReportPropertyChanging("Class");
                // Class is stored as a Guid and, as with the other Guid members, no check is made
                // here against any other entity.
                _Class = StructuralObject.SetValidValue(value, "Class");
                ReportPropertyChanged("Class");
                OnClassChanged();
            }
        }
        private global::System.Guid _Class;
        partial void OnClassChanging(global::System.Guid value);
        partial void OnClassChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid UserId
        {
            get
            {
                return _UserId;
            }
            set
            {
                OnUserIdChanging(value);
                ReportPropertyChanging("UserId");
                _UserId = StructuralObject.SetValidValue(value, "UserId");
                ReportPropertyChanged("UserId");
                OnUserIdChanged();
            }
        }
        /// <summary>
        /// UserId is a required Guid stored exactly as given; the setter does not compare it with
        /// any other field.
        /// </summary>
        private global::System.Guid _UserId;
        partial void OnUserIdChanging(global::System.Guid value);
        partial void OnUserIdChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.DateTime Date
        {
            get
            {
                return _Date;
            }
            set
            {
                OnDateChanging(value);
                ReportPropertyChanging("Date");
                // DateTime is a value type, so this required member can never hold null; an unset
                // Date reads as DateTime.MinValue.
                _Date = StructuralObject.SetValidValue(value, "Date");
                ReportPropertyChanged("Date");
                OnDateChanged();
            }
        }
        private global::System.DateTime _Date;
        partial void OnDateChanging(global::System.DateTime value);
        partial void OnDateChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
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
                // Units is a plain Int32 and this setter adds no range check, so zero and negative
                // counts are stored as given.
                _Units = StructuralObject.SetValidValue(value, "Units");
                ReportPropertyChanged("Units");
                OnUnitsChanged();
            }
        }
        private global::System.Int32 _Units;
        partial void OnUnitsChanging(global::System.Int32 value);
        partial void OnUnitsChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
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
                // The false argument marks this string non-nullable: SetValidValue throws for null
                // before ReportPropertyChanged runs, so the field keeps its previous value. An
                // empty string passes.
                _Description = StructuralObject.SetValidValue(value, false, "Description");
                ReportPropertyChanged("Description");
                OnDescriptionChanged();
            }
        }
        /// <summary>
        /// Backing field that starts as null on a new object; it only becomes non-null once the
        /// factory or a caller sets Description.
        /// </summary>
        private global::System.String _Description;
        partial void OnDescriptionChanging(global::System.String value);
        partial void OnDescriptionChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Guid> SiteId
        {
            get
            {
                return _SiteId;
            }
            set
            {
                OnSiteIdChanging(value);
                ReportPropertyChanging("SiteId");
                // Nullable Guid: null is a valid stored value. The factory never sets it, so a new
                // LicenseUsage starts with SiteId null.
                _SiteId = StructuralObject.SetValidValue(value, "SiteId");
                ReportPropertyChanged("SiteId");
                OnSiteIdChanged();
            }
        }
        private Nullable<global::System.Guid> _SiteId;
        partial void OnSiteIdChanging(Nullable<global::System.Guid> value);
        partial void OnSiteIdChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Boolean Charged
        {
            get
            {
                return _Charged;
            }
            set
            {
                OnChargedChanging(value);
                ReportPropertyChanging("Charged");
                // Required Boolean. The factory always assigns it from its charged argument, so an
                // object built there never relies on the false default.
                _Charged = StructuralObject.SetValidValue(value, "Charged");
                ReportPropertyChanged("Charged");
                OnChargedChanged();
            }
        }
        private global::System.Boolean _Charged;
        partial void OnChargedChanging(global::System.Boolean value);
        partial void OnChargedChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Double> ExamTotalHours
        {
            get
            {
                return _ExamTotalHours;
            }
            set
            {
                OnExamTotalHoursChanging(value);
                ReportPropertyChanging("ExamTotalHours");
                // Nullable Double; this setter adds no range check, so any double value, or null,
                // is stored.
                _ExamTotalHours = StructuralObject.SetValidValue(value, "ExamTotalHours");
                ReportPropertyChanged("ExamTotalHours");
                OnExamTotalHoursChanged();
            }
        }
        private Nullable<global::System.Double> _ExamTotalHours;
        partial void OnExamTotalHoursChanging(Nullable<global::System.Double> value);
        partial void OnExamTotalHoursChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Int32> ChannelCount
        {
            get
            {
                return _ChannelCount;
            }
            set
            {
                OnChannelCountChanging(value);
                ReportPropertyChanging("ChannelCount");
                // Nullable Int32 left out of the factory. Null and zero are different values here,
                // so a reader has to treat HasValue being false separately from a count of 0.
                _ChannelCount = StructuralObject.SetValidValue(value, "ChannelCount");
                ReportPropertyChanged("ChannelCount");
                OnChannelCountChanged();
            }
        }
        private Nullable<global::System.Int32> _ChannelCount;
        partial void OnChannelCountChanging(Nullable<global::System.Int32> value);
        partial void OnChannelCountChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Boolean> HasVideo
        {
            get
            {
                return _HasVideo;
            }
            set
            {
                OnHasVideoChanging(value);
                ReportPropertyChanging("HasVideo");
                // Nullable Boolean with three states: true, false, or null when no value has been
                // set.
                _HasVideo = StructuralObject.SetValidValue(value, "HasVideo");
                ReportPropertyChanged("HasVideo");
                OnHasVideoChanged();
            }
        }
        private Nullable<global::System.Boolean> _HasVideo;
        partial void OnHasVideoChanging(Nullable<global::System.Boolean> value);
        partial void OnHasVideoChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Int64> ExamSize
        {
            get
            {
                return _ExamSize;
            }
            set
            {
                OnExamSizeChanging(value);
                ReportPropertyChanging("ExamSize");
                // Nullable Int64, so it holds values beyond Int32.MaxValue (2,147,483,647), for
                // example 3,000,000,000.
                _ExamSize = StructuralObject.SetValidValue(value, "ExamSize");
                ReportPropertyChanged("ExamSize");
                OnExamSizeChanged();
            }
        }
        private Nullable<global::System.Int64> _ExamSize;
        partial void OnExamSizeChanging(Nullable<global::System.Int64> value);
        partial void OnExamSizeChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String ExamThumbprint
        {
            get
            {
                return _ExamThumbprint;
            }
            set
            {
                OnExamThumbprintChanging(value);
                ReportPropertyChanging("ExamThumbprint");
                // The true argument marks the string nullable, so null passes SetValidValue and is
                // stored. Description, by contrast, passes false.
                _ExamThumbprint = StructuralObject.SetValidValue(value, true, "ExamThumbprint");
                ReportPropertyChanged("ExamThumbprint");
                OnExamThumbprintChanged();
            }
        }
        private global::System.String _ExamThumbprint;
        partial void OnExamThumbprintChanging(global::System.String value);
        partial void OnExamThumbprintChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String OrderThumbprint
        {
            get
            {
                return _OrderThumbprint;
            }
            set
            {
                OnOrderThumbprintChanging(value);
                ReportPropertyChanging("OrderThumbprint");
                // Same nullable-string handling as ExamThumbprint. The two are stored
                // independently, and neither setter reads the other.
                _OrderThumbprint = StructuralObject.SetValidValue(value, true, "OrderThumbprint");
                ReportPropertyChanged("OrderThumbprint");
                OnOrderThumbprintChanged();
            }
        }
        private global::System.String _OrderThumbprint;
        partial void OnOrderThumbprintChanging(global::System.String value);
        partial void OnOrderThumbprintChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String IdOfExam
        {
            get
            {
                return _IdOfExam;
            }
            set
            {
                OnIdOfExamChanging(value);
                ReportPropertyChanging("IdOfExam");
                // A nullable string kept separately from the required Guid ExamId; this class does
                // not derive either value from the other.
                _IdOfExam = StructuralObject.SetValidValue(value, true, "IdOfExam");
                ReportPropertyChanged("IdOfExam");
                OnIdOfExamChanged();
            }
        }
        private global::System.String _IdOfExam;
        partial void OnIdOfExamChanging(global::System.String value);
        partial void OnIdOfExamChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.DateTime> DateOfExam
        {
            get
            {
                return _DateOfExam;
            }
            set
            {
                OnDateOfExamChanging(value);
                ReportPropertyChanging("DateOfExam");
                // Nullable DateTime, unlike the required Date above, so an unset value reads as
                // null rather than DateTime.MinValue.
                _DateOfExam = StructuralObject.SetValidValue(value, "DateOfExam");
                ReportPropertyChanged("DateOfExam");
                OnDateOfExamChanged();
            }
        }
        private Nullable<global::System.DateTime> _DateOfExam;
        partial void OnDateOfExamChanging(Nullable<global::System.DateTime> value);
        partial void OnDateOfExamChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Int32> ArchiveOverdueDays
        {
            get
            {
                return _ArchiveOverdueDays;
            }
            set
            {
                OnArchiveOverdueDaysChanging(value);
                ReportPropertyChanging("ArchiveOverdueDays");
                // Nullable Int32 stored as given; this setter checks neither sign nor range.
                _ArchiveOverdueDays = StructuralObject.SetValidValue(value, "ArchiveOverdueDays");
                ReportPropertyChanged("ArchiveOverdueDays");
                OnArchiveOverdueDaysChanged();
            }
        }
        private Nullable<global::System.Int32> _ArchiveOverdueDays;
        partial void OnArchiveOverdueDaysChanging(Nullable<global::System.Int32> value);
        partial void OnArchiveOverdueDaysChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Guid> BedId
        {
            get
            {
                return _BedId;
            }
            set
            {
                OnBedIdChanging(value);
                ReportPropertyChanging("BedId");
                // Nullable Guid stored independently of BedName, so setting one leaves the other
                // unchanged.
                _BedId = StructuralObject.SetValidValue(value, "BedId");
                ReportPropertyChanged("BedId");
                OnBedIdChanged();
            }
        }
        private Nullable<global::System.Guid> _BedId;
        partial void OnBedIdChanging(Nullable<global::System.Guid> value);
        partial void OnBedIdChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String BedName
        {
            get
            {
                return _BedName;
            }
            set
            {
                OnBedNameChanging(value);
                ReportPropertyChanging("BedName");
                // Nullable string; null is accepted because the second argument to SetValidValue
                // is true.
                _BedName = StructuralObject.SetValidValue(value, true, "BedName");
                ReportPropertyChanged("BedName");
                OnBedNameChanged();
            }
        }
        private global::System.String _BedName;
        partial void OnBedNameChanging(global::System.String value);
        partial void OnBedNameChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String RecorderSerial
        {
            get
            {
                return _RecorderSerial;
            }
            set
            {
                OnRecorderSerialChanging(value);
                ReportPropertyChanging("RecorderSerial");
                // Nullable string that this class treats as free text; it enforces no format.
                _RecorderSerial = StructuralObject.SetValidValue(value, true, "RecorderSerial");
                ReportPropertyChanged("RecorderSerial");
                OnRecorderSerialChanged();
            }
        }
        private global::System.String _RecorderSerial;
        partial void OnRecorderSerialChanging(global::System.String value);
        partial void OnRecorderSerialChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String RecorderVersion
        {
            get
            {
                return _RecorderVersion;
            }
            set
            {
                OnRecorderVersionChanging(value);
                ReportPropertyChanging("RecorderVersion");
                // Nullable string like RecorderSerial, and set independently of it.
                _RecorderVersion = StructuralObject.SetValidValue(value, true, "RecorderVersion");
                ReportPropertyChanged("RecorderVersion");
                OnRecorderVersionChanged();
            }
        }
        private global::System.String _RecorderVersion;
        partial void OnRecorderVersionChanging(global::System.String value);
        partial void OnRecorderVersionChanged();

        #endregion

    
    }
}
