/*
 * Defines the Bed entity, which Entity Framework tracks through EntityObject. It holds a key, a
 * name, a default exam type id, an optional computer name and sync fields (last update, deleted
 * flag, sync site and last sync time). Each mapped setter runs the value through
 * StructuralObject.SetValidValue between ReportPropertyChanging and ReportPropertyChanged so that
 * change tracking sees it. The same object also serves as a schedule category, using the bed's id
 * and name, and as an IDataErrorInfo source, with length rules and messages that are either
 * localized or English. Equality, hashing and the ISyncable UniqueId all rest on BedId alone.
 */
#pragma warning disable 1591

namespace ralvaTra.Patient.Data
{
    using System;
    using System.Data.Objects.DataClasses;
    using System.Runtime.Serialization;
    using System.Windows.Media;
    using System.Xml.Serialization;
    using System.ComponentModel;
    using System.Text;

    using Toolbox.Utils.ScheduleControl;

    using ralvaTra.Localization;
    
    /// <summary>
    /// IsReference = true makes DataContract serialization keep object identity, so a bed reached
    /// twice in one graph is written once and then referenced.
    /// </summary>
    [Serializable]
    [DataContract(IsReference = true)]
    [EdmEntityType(NamespaceName="ralvaTra.Patient.Data.PatManModel", Name="Bed")]
    public class Bed : EntityObject, IScheduleItemCategory, IValidationInfo, IDataErrorInfo, ISyncable
    {
        #region Factory Method
        /// <summary>
        /// Create a new Bed object.
        /// </summary>
        /// <param name="bedId">Initial value of the BedId property.</param>
        /// <param name="bedName">Initial value of the BedName property.</param>
        /// <param name="defaultExamTypeId">Initial value of the DefaultExamTypeId property.</param>
        public static Bed CreateBed(global::System.Guid bedId, global::System.String bedName, global::System.Guid defaultExamTypeId)
        {
            // Only the three non-nullable fields are set here; ComputerName, LastUpdated, Deleted
            // and the sync fields start as null. A null bedName throws inside the BedName setter,
            // because that setter passes isNullable false.
            Bed bed = new Bed();
            bed.BedId = bedId;
            bed.BedName = bedName;
            bed.DefaultExamTypeId = defaultExamTypeId;
            return bed;
        }
        #endregion

        #region Primitive Properties
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty=true, IsNullable=false)]
        [DataMember()]
        public global::System.Guid BedId
        {
            get
            {
                return _BedId;
            }
            set
            {
                // Only the key setter skips the change notices when the value is unchanged; every
                // other setter reports on each assignment, even an equal one.
                if (_BedId != value)
                {
                    ReportPropertyChanging("BedId");
                    _BedId = StructuralObject.SetValidValue(value, "BedId");
                    ReportPropertyChanged("BedId");
                }
            }
        }
        private global::System.Guid _BedId;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public global::System.String BedName
        {
            get
            {
                return _BedName;
            }
            set
            {
                ReportPropertyChanging("BedName");
                // The false argument marks the column as non-nullable, so assigning null throws
                // here rather than being caught by the validation indexer. Empty or whitespace
                // names pass this point and are only flagged by _GetErrorMessage.
                _BedName = StructuralObject.SetValidValue(value, false, "BedName");
                ReportPropertyChanged("BedName");
            }
        }
        private global::System.String _BedName;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public global::System.Guid DefaultExamTypeId
        {
            get
            {
                return _DefaultExamTypeId;
            }
            set
            {
                ReportPropertyChanging("DefaultExamTypeId");
                _DefaultExamTypeId = StructuralObject.SetValidValue(value, "DefaultExamTypeId");
                ReportPropertyChanged("DefaultExamTypeId");
            }
        }
        private global::System.Guid _DefaultExamTypeId;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public global::System.String ComputerName
        {
            get
            {
                return _ComputerName;
            }
            set
            {
                ReportPropertyChanging("ComputerName");
                // True lets null through, and _GetErrorMessage treats a null computer name as
                // valid.
                _ComputerName = StructuralObject.SetValidValue(value, true, "ComputerName");
                ReportPropertyChanged("ComputerName");
            }
        }
        private global::System.String _ComputerName;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public Nullable<global::System.DateTime> LastUpdated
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
        private Nullable<global::System.DateTime> _LastUpdated;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public Nullable<global::System.Boolean> Deleted
        {
            get
            {
                return _Deleted;
            }
            set
            {
                ReportPropertyChanging("Deleted");
                _Deleted = StructuralObject.SetValidValue(value, "Deleted");
                ReportPropertyChanged("Deleted");
            }
        }
        private Nullable<global::System.Boolean> _Deleted;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public Nullable<global::System.Guid> ConfigSyncSiteId
        {
            get
            {
                return _ConfigSyncSiteId;
            }
            set
            {
                ReportPropertyChanging("ConfigSyncSiteId");
                _ConfigSyncSiteId = StructuralObject.SetValidValue(value, "ConfigSyncSiteId");
                ReportPropertyChanged("ConfigSyncSiteId");
            }
        }
        private Nullable<global::System.Guid> _ConfigSyncSiteId;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public Nullable<global::System.DateTime> LastConfigSync
        {
            get
            {
                return _LastConfigSync;
            }
            set
            {
                ReportPropertyChanging("LastConfigSync");
                _LastConfigSync = StructuralObject.SetValidValue(value, "LastConfigSync");
                ReportPropertyChanged("LastConfigSync");
            }
        }
        private Nullable<global::System.DateTime> _LastConfigSync;
        #endregion

        #region Navigation Properties
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        public ExamType DefaultExamType 
        {
            get
            {
                return _defaultExamType;
            }
            set
            {
                // Assigning an exam type copies its ExamTypeId through the DefaultExamTypeId
                // setter, which raises its change notices. A null value clears only
                // the reference and keeps the previous id.
                if(null!=value && value.ExamTypeId!=_DefaultExamTypeId)
                {
                    DefaultExamTypeId = value.ExamTypeId;
                }
                _defaultExamType = value;
                OnPropertyChanged("DefaultExamType");
            }
        }

        /// <summary>
        /// This field has no DataMember or Edm attribute, so DataContract serialization leaves it
        /// out and only DefaultExamTypeId travels with the bed.
        /// </summary>
        private ExamType _defaultExamType;
        #endregion


        #region ScheduleItemInfo implementation

        public Guid ScheduleItemCategoryId
        {
            // Reads the backing field, so the category id is always the same value as BedId and
            // UniqueId.
            get { return _BedId; }
        }

        // The category name is the bed name
        public string ScheduleItemCategoryName
        {
            get { return _BedName; }
        }

        /// <summary>
        /// A plain auto-property with no DataMember, so the colour is neither persisted nor
        /// serialized and resets to default on a new instance.
        /// </summary>
        public Color ScheduleItemCategoryColor { get; set; }
        #endregion


        #region IValidationInfo

        // Maximum limits
        private const int _bedNameMaxLength = 50;
        /// <summary>
        /// The 512 limit is checked only when a computer name is present; null passes.
        /// </summary>
        private const int _computerNameMaxLength = 512;

        // Build the entity error
        public string Error
        {
            get
            {
                StringBuilder sb = new StringBuilder();

                // The order is fixed, BedName first and then ComputerName. Each message is
                // followed by a line break, so both failing gives two lines, and both valid gives
                // an empty string.
                if (this["BedName"].Length > 0) sb.AppendLine(this["BedName"]);
                if (this["ComputerName"].Length > 0) sb.AppendLine(this["ComputerName"]);
                return sb.ToString();
            }
        }

        // Build a columnwise error
        public string this[string columnName]
        {
            get
            {
                return _GetErrorMessage(columnName);
            }
        }

        private string _GetErrorMessage(string columnName)
        {
            string errorMessageString = string.Empty;
            string errorMessageFormatString = string.Empty;

            // The column checks are independent string matches. Any other column name, including a
            // mapped one such as DefaultExamTypeId, falls through and returns an empty string,
            // which means no error.
            if (columnName == "BedName")
            {
                // Null, empty and whitespace-only names fail, as does a long one. For example, a
                // 51-character name fails, and a 50-character name passes.
                if (string.IsNullOrWhiteSpace(BedName) || BedName.Length > _bedNameMaxLength)
                {
                    
                    // The localized resource string must contain a {0} placeholder as well,
                    // because both branches go through the same string.Format call.
                    if (TranslatedErrorMessages)
                    {
                        errorMessageFormatString = Strings.InvalidBedNameString;
                    }
                    else
                    {
                        errorMessageFormatString = "The bed name must be specified and cannot exceed {0} characters";
                    }
                    // The limit is substituted into the message; with the English text this yields
                    // "The bed name must be specified and cannot exceed 50 characters".
                    errorMessageString = string.Format(errorMessageFormatString, _bedNameMaxLength);
                }
            }

            if (columnName == "ComputerName")
            {
                if (null != ComputerName)
                {
                    if (ComputerName.Length > _computerNameMaxLength)
                    {
                        if (TranslatedErrorMessages)
                        {
                            errorMessageFormatString = Strings.InvalidBedComputerNameString;
                        }
                        else
                        {
                            errorMessageFormatString = "The computer name cannot exceed {0} characters";
                        }
                        // For example, a 513-character computer name produces "The computer name
                        // cannot exceed 512 characters" when untranslated.
                        errorMessageString = string.Format(errorMessageFormatString, _computerNameMaxLength);
                    }
                }
            }
            return errorMessageString;
        }

        /// <summary>
        /// This defaults to false, so the English fallback text is used until a caller turns it on.
        /// Like the colour, it carries no DataMember and is not serialized.
        /// </summary>
        public bool TranslatedErrorMessages { get; set; }

        #endregion

        
        #region comparison implementation
        public override bool Equals(object obj)
        {
            Bed br = obj as Bed;
            // Two beds are equal when their ids match, since br.UniqueId returns br's _BedId; all
            // other fields are ignored. A null argument or a non-Bed object yields false.
            if (null == br || _BedId != br.UniqueId)
            {
                return false;
            }
            return true;

        }

        public override int GetHashCode()
        {
            // This hash is consistent with Equals because both use only BedId. Changing BedId
            // while the bed sits in a hash-based collection would leave it under the old hash.
            return _BedId.GetHashCode();
        }
        #endregion

        #region ISyncable Members

        public Guid UniqueId
        {
            get
            {
                return _BedId;
            }
            set
            {
                // The identity can only be changed through BedId; any assignment to UniqueId
                // throws, so sync code may read it but never set it.
                throw new NotSupportedException();
            }
        }

        #endregion
    }
}
#pragma warning restore 1591
