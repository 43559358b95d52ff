/*
 * Defines Entity Framework entity classes that are mapped by their attributes to entity types in
 * one conceptual model, and adds a few lookup helpers to one of them. Each scalar property keeps
 * its value in a private field. Its setter runs a partial "changing" hook, reports the change to
 * the tracker, validates the value with StructuralObject.SetValidValue, reports completion and
 * then runs a partial "changed" hook, so an object context and any PropertyChanging or
 * PropertyChanged listeners see every assignment. The static Create methods build a new, untracked
 * instance and assign each non-nullable property through those setters. Modality also reaches its
 * file formats through a relationship collection and uses them to pick a format by extension,
 * decide whether recording is possible and build a per-connection XML file name. The Serializable
 * and DataContract attributes let instances travel through binary or data-contract serialization,
 * with IsReference keeping shared objects and cycles intact.
 */
using System;
using System.ComponentModel;
using System.Data.Objects;
using System.Data.Objects.DataClasses;
using System.IO.Compression;
using System.Linq;
using System.Runtime.Serialization;

using System.Xml.Serialization;


namespace ralvaTra.Patient.Data
{
    #region Entities

    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [EdmEntityTypeAttribute(NamespaceName = "ralvaTra.Patient.Data.PatManModel", Name = "Modality")]
    [Serializable()]
    [DataContractAttribute(IsReference = true)]
    public partial class Modality : EntityObject, ISyncable
    {
        #region Factory Method

        /// <summary>
        /// Create a new Modality object.
        /// </summary>
        /// <param name="modalityId">Initial value of the ModalityId property.</param>
        /// <param name="modalityName">Initial value of the ModalityName property.</param>
        /// <param name="description">Initial value of the Description property.</param>
        /// <param name="modalityXmlFileName">Initial value of the ModalityXmlFileName property.</param>
        /// <param name="canChangeWorkflowState">Initial value of the CanChangeWorkflowState property.</param>
        /// <param name="importAfterRecord">Initial value of the ImportAfterRecord property.</param>
        public static Modality CreateModality(Guid modalityId, string modalityName, string description, string modalityXmlFileName, bool canChangeWorkflowState, bool importAfterRecord)
        {
            // The factory creates a detached Modality and assigns exactly the six non-nullable
            // properties through their setters, so the same validation and notifications run as
            // for any later assignment. TargetFileFormatId, ExamPre, PatientPre, VisitPre and
            // LastUpdated stay null until set.
            Modality modality = new Modality();
            // The key is assigned while the object is not yet tracked by any context, which is the
            // point where a key may still be set freely.
            modality.ModalityId = modalityId;
            // ModalityName, Description and ModalityXmlFileName are non-nullable strings, so
            // passing null for any of them makes SetValidValue throw and no half-built Modality is
            // returned.
            modality.ModalityName = modalityName;
            modality.Description = description;
            modality.ModalityXmlFileName = modalityXmlFileName;
            // The two flags are value types, so they cannot fail validation; they are set here
            // only so the creator states them explicitly instead of relying on the default false.
            modality.CanChangeWorkflowState = canChangeWorkflowState;
            modality.ImportAfterRecord = importAfterRecord;
            return modality;
        }

        #endregion
        #region Primitive Properties

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = true, IsNullable = false)]
        [DataMemberAttribute()]
        public Guid ModalityId
        {
            get
            {
                // Getters read the backing field directly and raise no notification, so reading a
                // property never marks the entity as changed.
                return _ModalityId;
            }
            set
            {
                // Only key setters compare before assigning. Entity Framework rejects a key change
                // on an entity its context already tracks, and this guard lets code reassign the
                // same key without ever reaching that check.
                if (_ModalityId != value)
                {
                    // The order matters: the hook and ReportPropertyChanging run while the field
                    // still holds the old value, and the field is written only after both have
                    // returned, so a throwing hook or tracker leaves the old key in place.
                    ModalityIdChanging(value);
                    ReportPropertyChanging("ModalityId");
                    // For a Guid there is no null to reject, so SetValidValue hands the value back
                    // and the call only keeps the setter shape uniform.
                    _ModalityId = StructuralObject.SetValidValue(value, "ModalityId");
                    ReportPropertyChanged("ModalityId");
                    ModalityIdChanged();
                }
            }
        }
        /// <summary>
        /// UniqueId reads this field directly, so the synchronisation id and the entity key are
        /// always the same value.
        /// </summary>
        private Guid _ModalityId;
        /// <summary>
        /// These hooks carry no "On" prefix in this class, so a partial implementation must use
        /// exactly these names. If no part of the class gives a body, C# drops each call together
        /// with the evaluation of its argument.
        /// </summary>
        partial void ModalityIdChanging(Guid value);
        partial void ModalityIdChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMemberAttribute()]
        public string ModalityName
        {
            get
            {
                return _ModalityName;
            }
            set
            {
                // Non-key setters have no equality guard, so every assignment raises both
                // notifications and both hooks, even when the new string equals the old one.
                ModalityNameChanging(value);
                ReportPropertyChanging("ModalityName");
                // Passing false means null is not allowed here, and SetValidValue throws for null.
                // Only null is checked, so an empty or blank name is still accepted.
                _ModalityName = StructuralObject.SetValidValue(value, false, "ModalityName");
                ReportPropertyChanged("ModalityName");
                ModalityNameChanged();
            }
        }
        private string _ModalityName;
        partial void ModalityNameChanging(string value);
        partial void ModalityNameChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMemberAttribute()]
        public string Description
        {
            get
            {
                return _Description;
            }
            set
            {
                // DescriptionChanging runs before the field is written, so inside that hook the
                // Description getter still returns the previous text while the parameter carries
                // the new one.
                DescriptionChanging(value);
                ReportPropertyChanging("Description");
                _Description = StructuralObject.SetValidValue(value, false, "Description");
                ReportPropertyChanged("Description");
                DescriptionChanged();
            }
        }
        private string _Description;
        partial void DescriptionChanging(string value);
        partial void DescriptionChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMemberAttribute()]
        public string ModalityXmlFileName
        {
            get
            {
                return _ModalityXmlFileName;
            }
            set
            {
                ModalityXmlFileNameChanging(value);
                ReportPropertyChanging("ModalityXmlFileName");
                // ClientModalityXmlFileName builds its result from this value, so changing it also
                // changes the path that ModalityFileExists checks. A blank value is accepted here
                // but leads to an empty client file name.
                _ModalityXmlFileName = StructuralObject.SetValidValue(value, false, "ModalityXmlFileName");
                ReportPropertyChanged("ModalityXmlFileName");
                ModalityXmlFileNameChanged();
            }
        }
        private string _ModalityXmlFileName;
        partial void ModalityXmlFileNameChanging(string value);
        partial void ModalityXmlFileNameChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Guid> TargetFileFormatId
        {
            get
            {
                return _TargetFileFormatId;
            }
            set
            {
                TargetFileFormatIdChanging(value);
                ReportPropertyChanging("TargetFileFormatId");
                // Null is a valid value here and means no target format is chosen. In that case
                // GetFileFormat always reports canRecord as false, because no FileFormatId can
                // equal null.
                _TargetFileFormatId = StructuralObject.SetValidValue(value, "TargetFileFormatId");
                ReportPropertyChanged("TargetFileFormatId");
                TargetFileFormatIdChanged();
            }
        }
        private Nullable<global::System.Guid> _TargetFileFormatId;
        partial void TargetFileFormatIdChanging(Nullable<global::System.Guid> value);
        partial void TargetFileFormatIdChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMemberAttribute()]
        public string ExamPre
        {
            get
            {
                return _ExamPre;
            }
            set
            {
                ExamPreChanging(value);
                ReportPropertyChanging("ExamPre");
                // Passing true lets ExamPre hold null, unlike the required name fields above, so
                // code that reads it must handle a missing value.
                _ExamPre = StructuralObject.SetValidValue(value, true, "ExamPre");
                ReportPropertyChanged("ExamPre");
                ExamPreChanged();
            }
        }
        private string _ExamPre;
        partial void ExamPreChanging(string value);
        partial void ExamPreChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMemberAttribute()]
        public string PatientPre
        {
            get
            {
                return _PatientPre;
            }
            set
            {
                // PatientPre follows the same nullable-string rule as ExamPre. Its hooks and
                // notifications still fire when null is assigned over null.
                PatientPreChanging(value);
                ReportPropertyChanging("PatientPre");
                _PatientPre = StructuralObject.SetValidValue(value, true, "PatientPre");
                ReportPropertyChanged("PatientPre");
                PatientPreChanged();
            }
        }
        private string _PatientPre;
        partial void PatientPreChanging(string value);
        partial void PatientPreChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMemberAttribute()]
        public string VisitPre
        {
            get
            {
                return _VisitPre;
            }
            set
            {
                VisitPreChanging(value);
                ReportPropertyChanging("VisitPre");
                // VisitPre accepts null as well, and the factory never sets it, so a freshly
                // created Modality has all three of these strings null.
                _VisitPre = StructuralObject.SetValidValue(value, true, "VisitPre");
                ReportPropertyChanged("VisitPre");
                VisitPreChanged();
            }
        }
        private string _VisitPre;
        partial void VisitPreChanging(string value);
        partial void VisitPreChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMemberAttribute()]
        public bool CanChangeWorkflowState
        {
            get
            {
                return _CanChangeWorkflowState;
            }
            set
            {
                CanChangeWorkflowStateChanging(value);
                ReportPropertyChanging("CanChangeWorkflowState");
                // Boolean values need no checking, so SetValidValue returns the value unchanged.
                // The call still sits between the two reports so the tracker sees a normal change.
                _CanChangeWorkflowState = StructuralObject.SetValidValue(value, "CanChangeWorkflowState");
                ReportPropertyChanged("CanChangeWorkflowState");
                CanChangeWorkflowStateChanged();
            }
        }
        private bool _CanChangeWorkflowState;
        partial void CanChangeWorkflowStateChanging(bool value);
        partial void CanChangeWorkflowStateChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMemberAttribute()]
        public bool ImportAfterRecord
        {
            get
            {
                return _ImportAfterRecord;
            }
            set
            {
                ImportAfterRecordChanging(value);
                ReportPropertyChanging("ImportAfterRecord");
                // ImportAfterRecord is required by the factory, but since a bool cannot be null
                // the IsNullable=false flag adds no extra check beyond the type itself.
                _ImportAfterRecord = StructuralObject.SetValidValue(value, "ImportAfterRecord");
                ReportPropertyChanged("ImportAfterRecord");
                ImportAfterRecordChanged();
            }
        }
        private bool _ImportAfterRecord;
        partial void ImportAfterRecordChanging(bool value);
        partial void ImportAfterRecordChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMemberAttribute()]
        public Nullable<global::System.DateTime> LastUpdated
        {
            get
            {
                return _LastUpdated;
            }
            set
            {
                LastUpdatedChanging(value);
                ReportPropertyChanging("LastUpdated");
                // LastUpdated is nullable on Modality, so null means no update time is recorded.
                // This differs from MonitoringType, where the factory demands a value.
                _LastUpdated = StructuralObject.SetValidValue(value, "LastUpdated");
                ReportPropertyChanged("LastUpdated");
                LastUpdatedChanged();
            }
        }
        private Nullable<global::System.DateTime> _LastUpdated;
        partial void LastUpdatedChanging(Nullable<global::System.DateTime> value);
        partial void LastUpdatedChanged();

        #endregion

        #region Navigation Properties

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("ralvaTra.Patient.Data.PatManModel", "Modality2FileFormat", "FileFormat")]
        public EntityCollection<FileFormat> FileFormats
        {
            get
            {
                // The collection is owned by the relationship manager, not by a field, and is
                // looked up by the qualified relationship name and target role. These strings must
                // match the attribute above and the model, or the lookup fails.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<FileFormat>("ralvaTra.Patient.Data.PatManModel.Modality2FileFormat", "FileFormat");
            }
            set
            {
                // A null assignment is ignored, so the getter keeps returning the manager's
                // collection. A non-null collection is handed to the manager to become this end of
                // the relationship, which is how a deserializer can supply it.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<FileFormat>("ralvaTra.Patient.Data.PatManModel.Modality2FileFormat", "FileFormat", value);
                }
            }
        }

        #endregion

        /// <summary>
        /// The getter exposes the entity key through ISyncable. The setter always throws
        /// NotSupportedException, so the id can change only through ModalityId, where key tracking
        /// applies.
        /// </summary>
        public Guid UniqueId { get => _ModalityId; set => throw new NotSupportedException(); }

        public bool ModalityFileExists ( IConnection connection,
                                         bool isAcquire )
        {
            // The path comes from ClientModalityXmlFileName and depends on the connection. When
            // ModalityXmlFileName is blank, an empty string is what gets passed on to Exists.
            string modalityFilePath = ClientModalityXmlFileName( connection );
            // A new helper is created on every call and configured only by isAcquire. The result
            // is whatever its Exists reports for the computed name, and no state is kept on the
            // Modality.
            ModalityXmlFileHelper modalityXmlFileHelper = new ModalityXmlFileHelper( isAcquire );
            return modalityXmlFileHelper.Exists( modalityFilePath );
        }

        public FileFormat GetFileFormat ( string extension )
        {
            // This overload calls the two-argument version and discards canRecord, so it throws in
            // exactly the same case when no format matches the extension.
            return GetFileFormat( extension,

                                  out _ );
        }

        public FileFormat GetFileFormat ( string extension,
                                      out bool canRecord )
        {
            // Extensions are compared ordinally without regard to case, so "EDF" matches a format
            // whose extension is "edf". When several formats share an extension, the first one the
            // collection yields is used, and a null extension never matches.
            var result = FileFormats.FirstOrDefault( f => f.FileExtension.Equals( extension,
                                                                                  StringComparison.OrdinalIgnoreCase ) );

            // When nothing matches, a NullReferenceException with its own message is thrown
            // instead of returning null. canRecord is then never assigned, so callers must catch
            // this exception rather than test the result.
            if ( result == null )
                throw new NullReferenceException( "No FileFormat found!" );

            // This second search ignores the extension entirely and looks for the modality's
            // target format. canRecord therefore describes the modality, not the format being
            // returned.
            var recordFormat = FileFormats.FirstOrDefault( f => f.FileFormatId == TargetFileFormatId );
            // Example: with formats A (".edf") and B (".xyz", CanWrite true) and
            // TargetFileFormatId equal to B's id, GetFileFormat("EDF") returns A with canRecord
            // true. If the target is null or not in the collection, canRecord is false.
            canRecord = recordFormat != null && recordFormat.CanWrite;

            return result;
        }

        public string ClientModalityXmlFileName ( IConnection connection )
        {
            // A null, empty or whitespace-only name yields an empty string, and in that case
            // connection is never dereferenced, so a null connection passes safely through this
            // branch.
            if ( ModalityXmlFileName == null ||
                 ModalityXmlFileName.Trim().Length == 0 )
                return "";

            // The untrimmed name is joined after the connection's DesiredConnectionId and a
            // hyphen. For example, an id that prints as 7 and the name "eeg.xml" give "7-eeg.xml",
            // and a name " eeg.xml" would keep its leading space.
            return $"{connection.DesiredConnectionId}-{ModalityXmlFileName}";
        }
    }

    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [EdmEntityTypeAttribute(NamespaceName = "ralvaTra.Patient.Data.PatManModel", Name = "MonitoringLog")]
    [Serializable()]
    [DataContractAttribute(IsReference = true)]
    public partial class MonitoringLog : EntityObject
    {
        #region Factory Method

        /// <summary>
        /// Create a new MonitoringLog object.
        /// </summary>
        /// <param name="monitoringLogId">Initial value of the MonitoringLogId property.</param>
        /// <param name="examId">Initial value of the ExamId property.</param>
        /// <param name="userId">Initial value of the UserId property.</param>
        /// <param name="date">Initial value of the Date property.</param>
        /// <param name="recordType">Initial value of the RecordType property.</param>
        public static MonitoringLog CreateMonitoringLog(global::System.Guid monitoringLogId, global::System.Guid examId, global::System.Guid userId, global::System.DateTime date, int recordType)
        {
            // The factory sets the key, both ids, the date and the record type, which are the five
            // non-nullable values. Comment and the five nullable status or count fields stay null
            // until assigned.
            MonitoringLog monitoringLog = new MonitoringLog();
            monitoringLog.MonitoringLogId = monitoringLogId;
            monitoringLog.ExamId = examId;
            monitoringLog.UserId = userId;
            monitoringLog.Date = date;
            monitoringLog.RecordType = recordType;
            return monitoringLog;
        }

        #endregion
        #region Primitive Properties

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = true, IsNullable = false)]
        [DataMemberAttribute()]
        public global::System.Guid MonitoringLogId
        {
            get
            {
                return _MonitoringLogId;
            }
            set
            {
                // Like every key setter in this file, this one skips everything when the value is
                // unchanged, so reassigning the same id on a tracked log does not trip the
                // key-change check.
                if (_MonitoringLogId != value)
                {
                    // Hooks in this class use the "On" prefix, unlike those of Modality, so
                    // partial implementations must match these names exactly.
                    OnMonitoringLogIdChanging(value);
                    ReportPropertyChanging("MonitoringLogId");
                    _MonitoringLogId = StructuralObject.SetValidValue(value, "MonitoringLogId");
                    ReportPropertyChanged("MonitoringLogId");
                    OnMonitoringLogIdChanged();
                }
            }
        }
        private global::System.Guid _MonitoringLogId;
        partial void OnMonitoringLogIdChanging(global::System.Guid value);
        partial void OnMonitoringLogIdChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMemberAttribute()]
        public global::System.Guid ExamId
        {
            get
            {
                return _ExamId;
            }
            set
            {
                // ExamId is a plain Guid with no navigation property in this class, so it is never
                // checked against an exam here. The setter fires on every assignment.
                OnExamIdChanging(value);
                ReportPropertyChanging("ExamId");
                _ExamId = StructuralObject.SetValidValue(value, "ExamId");
                ReportPropertyChanged("ExamId");
                OnExamIdChanged();
            }
        }
        private global::System.Guid _ExamId;
        partial void OnExamIdChanging(global::System.Guid value);
        partial void OnExamIdChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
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
                // UserId is required by the factory but is not validated beyond being a Guid, so
                // Guid.Empty is accepted like any other value.
                _UserId = StructuralObject.SetValidValue(value, "UserId");
                ReportPropertyChanged("UserId");
                OnUserIdChanged();
            }
        }
        private global::System.Guid _UserId;
        partial void OnUserIdChanging(global::System.Guid value);
        partial void OnUserIdChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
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
                // Date is a non-nullable DateTime, so the factory has to supply one. SetValidValue
                // passes it through without checking its range or kind.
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
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMemberAttribute()]
        public string Comment
        {
            get
            {
                return _Comment;
            }
            set
            {
                OnCommentChanging(value);
                ReportPropertyChanging("Comment");
                // Comment is the only string on MonitoringLog and is nullable, so a log entry
                // without text stores null.
                _Comment = StructuralObject.SetValidValue(value, true, "Comment");
                ReportPropertyChanged("Comment");
                OnCommentChanged();
            }
        }
        private string _Comment;
        partial void OnCommentChanging(string value);
        partial void OnCommentChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Int32> AmplifierStatus
        {
            get
            {
                return _AmplifierStatus;
            }
            set
            {
                OnAmplifierStatusChanging(value);
                ReportPropertyChanging("AmplifierStatus");
                // The status fields are nullable ints, so null, meaning not recorded, stays
                // distinct from 0. The meaning of each number is not defined in this class.
                _AmplifierStatus = StructuralObject.SetValidValue(value, "AmplifierStatus");
                ReportPropertyChanged("AmplifierStatus");
                OnAmplifierStatusChanged();
            }
        }
        private Nullable<global::System.Int32> _AmplifierStatus;
        partial void OnAmplifierStatusChanging(Nullable<global::System.Int32> value);
        partial void OnAmplifierStatusChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Int32> CameraStatus
        {
            get
            {
                return _CameraStatus;
            }
            set
            {
                OnCameraStatusChanging(value);
                ReportPropertyChanging("CameraStatus");
                // CameraStatus uses the same nullable int pattern as AmplifierStatus, and is left
                // null by the factory.
                _CameraStatus = StructuralObject.SetValidValue(value, "CameraStatus");
                ReportPropertyChanged("CameraStatus");
                OnCameraStatusChanged();
            }
        }
        private Nullable<global::System.Int32> _CameraStatus;
        partial void OnCameraStatusChanging(Nullable<global::System.Int32> value);
        partial void OnCameraStatusChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Int32> FENVEZAQualityStatus
        {
            get
            {
                return _FENVEZAQualityStatus;
            }
            set
            {
                OnFENVEZAQualityStatusChanging(value);
                ReportPropertyChanging("FENVEZAQualityStatus");
                // FENVEZAQualityStatus is stored and tracked like the other status values, with no
                // range check beyond the int type.
                _FENVEZAQualityStatus = StructuralObject.SetValidValue(value, "FENVEZAQualityStatus");
                ReportPropertyChanged("FENVEZAQualityStatus");
                OnFENVEZAQualityStatusChanged();
            }
        }
        private Nullable<global::System.Int32> _FENVEZAQualityStatus;
        partial void OnFENVEZAQualityStatusChanging(Nullable<global::System.Int32> value);
        partial void OnFENVEZAQualityStatusChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Int32> PatientStatus
        {
            get
            {
                return _PatientStatus;
            }
            set
            {
                OnPatientStatusChanging(value);
                ReportPropertyChanging("PatientStatus");
                // PatientStatus is also optional. The factory never sets any of the four status
                // fields.
                _PatientStatus = StructuralObject.SetValidValue(value, "PatientStatus");
                ReportPropertyChanged("PatientStatus");
                OnPatientStatusChanged();
            }
        }
        private Nullable<global::System.Int32> _PatientStatus;
        partial void OnPatientStatusChanging(Nullable<global::System.Int32> value);
        partial void OnPatientStatusChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMemberAttribute()]
        public int RecordType
        {
            get
            {
                return _RecordType;
            }
            set
            {
                OnRecordTypeChanging(value);
                ReportPropertyChanging("RecordType");
                // RecordType is a required int that the factory takes as a parameter. Any int is
                // accepted, including 0 and negative values.
                _RecordType = StructuralObject.SetValidValue(value, "RecordType");
                ReportPropertyChanged("RecordType");
                OnRecordTypeChanged();
            }
        }
        private int _RecordType;
        partial void OnRecordTypeChanging(int value);
        partial void OnRecordTypeChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Int32> ConcurrentExams
        {
            get
            {
                return _ConcurrentExams;
            }
            set
            {
                OnConcurrentExamsChanging(value);
                ReportPropertyChanging("ConcurrentExams");
                // ConcurrentExams is nullable, so a log can be written without a count.
                // MonitoringType and MonitoringUserGroupView carry a non-nullable
                // MaxConcurrentExams instead.
                _ConcurrentExams = StructuralObject.SetValidValue(value, "ConcurrentExams");
                ReportPropertyChanged("ConcurrentExams");
                OnConcurrentExamsChanged();
            }
        }
        private Nullable<global::System.Int32> _ConcurrentExams;
        partial void OnConcurrentExamsChanging(Nullable<global::System.Int32> value);
        partial void OnConcurrentExamsChanged();

        #endregion
    
    }
    
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [EdmEntityTypeAttribute(NamespaceName = "ralvaTra.Patient.Data.PatManModel", Name = "MonitoringType")]
    [Serializable()]
    [DataContractAttribute(IsReference = true)]
    public partial class MonitoringType : EntityObject
    {

        #region Factory Method
    
        /// <summary>
        /// Create a new MonitoringType object.
        /// </summary>
        /// <param name="monitoringTypeId">Initial value of the MonitoringTypeId property.</param>
        /// <param name="name">Initial value of the Name property.</param>
        /// <param name="maxConcurrentExams">Initial value of the MaxConcurrentExams property.</param>
        /// <param name="maxInspectionInterval">Initial value of the MaxInspectionInterval property.</param>
        /// <param name="monitoringDataType">Initial value of the MonitoringDataType property.</param>
        /// <param name="lastUpdated">Initial value of the LastUpdated property.</param>
        public static MonitoringType CreateMonitoringType(global::System.Guid monitoringTypeId, global::System.String name, global::System.Int32 maxConcurrentExams, global::System.Int32 maxInspectionInterval, global::System.Int32 monitoringDataType, global::System.DateTime lastUpdated)
        {
            // All six non-nullable properties, including LastUpdated, must be passed in.
            // NotificationEmail is the only property this factory leaves at null.
            MonitoringType monitoringType = new MonitoringType();
            monitoringType.MonitoringTypeId = monitoringTypeId;
            monitoringType.Name = name;
            monitoringType.MaxConcurrentExams = maxConcurrentExams;
            monitoringType.MaxInspectionInterval = maxInspectionInterval;
            monitoringType.MonitoringDataType = monitoringDataType;
            monitoringType.LastUpdated = lastUpdated;
            return monitoringType;
        }
        #endregion
        #region Primitive Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid MonitoringTypeId
        {
            get
            {
                return _MonitoringTypeId;
            }
            set
            {
                // MonitoringTypeId is the single-column key of this entity, so only this setter
                // compares old and new values first.
                if (_MonitoringTypeId != value)
                {
                    OnMonitoringTypeIdChanging(value);
                    ReportPropertyChanging("MonitoringTypeId");
                    _MonitoringTypeId = StructuralObject.SetValidValue(value, "MonitoringTypeId");
                    ReportPropertyChanged("MonitoringTypeId");
                    OnMonitoringTypeIdChanged();
                }
            }
        }
        private global::System.Guid _MonitoringTypeId;
        partial void OnMonitoringTypeIdChanging(global::System.Guid value);
        partial void OnMonitoringTypeIdChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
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
                // Name is required: null throws in SetValidValue, while an empty string is
                // accepted.
                _Name = StructuralObject.SetValidValue(value, false, "Name");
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
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 MaxConcurrentExams
        {
            get
            {
                return _MaxConcurrentExams;
            }
            set
            {
                OnMaxConcurrentExamsChanging(value);
                ReportPropertyChanging("MaxConcurrentExams");
                // MaxConcurrentExams is an ordinary non-key int here, so it has no equality guard,
                // unlike the view below where the same name is part of the key.
                _MaxConcurrentExams = StructuralObject.SetValidValue(value, "MaxConcurrentExams");
                ReportPropertyChanged("MaxConcurrentExams");
                OnMaxConcurrentExamsChanged();
            }
        }
        private global::System.Int32 _MaxConcurrentExams;
        partial void OnMaxConcurrentExamsChanging(global::System.Int32 value);
        partial void OnMaxConcurrentExamsChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 MaxInspectionInterval
        {
            get
            {
                return _MaxInspectionInterval;
            }
            set
            {
                OnMaxInspectionIntervalChanging(value);
                ReportPropertyChanging("MaxInspectionInterval");
                // MaxInspectionInterval is stored as given. No unit or lower bound is enforced, so
                // 0 and negative values pass.
                _MaxInspectionInterval = StructuralObject.SetValidValue(value, "MaxInspectionInterval");
                ReportPropertyChanged("MaxInspectionInterval");
                OnMaxInspectionIntervalChanged();
            }
        }
        private global::System.Int32 _MaxInspectionInterval;
        partial void OnMaxInspectionIntervalChanging(global::System.Int32 value);
        partial void OnMaxInspectionIntervalChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String NotificationEmail
        {
            get
            {
                return _NotificationEmail;
            }
            set
            {
                OnNotificationEmailChanging(value);
                ReportPropertyChanging("NotificationEmail");
                // NotificationEmail is nullable and not parsed, so any string, or none, can be
                // stored.
                _NotificationEmail = StructuralObject.SetValidValue(value, true, "NotificationEmail");
                ReportPropertyChanged("NotificationEmail");
                OnNotificationEmailChanged();
            }
        }
        private global::System.String _NotificationEmail;
        partial void OnNotificationEmailChanging(global::System.String value);
        partial void OnNotificationEmailChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 MonitoringDataType
        {
            get
            {
                return _MonitoringDataType;
            }
            set
            {
                OnMonitoringDataTypeChanging(value);
                ReportPropertyChanging("MonitoringDataType");
                // MonitoringDataType is a plain required int, with no enum or range check applied
                // to it here.
                _MonitoringDataType = StructuralObject.SetValidValue(value, "MonitoringDataType");
                ReportPropertyChanged("MonitoringDataType");
                OnMonitoringDataTypeChanged();
            }
        }
        private global::System.Int32 _MonitoringDataType;
        partial void OnMonitoringDataTypeChanging(global::System.Int32 value);
        partial void OnMonitoringDataTypeChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.DateTime LastUpdated
        {
            get
            {
                return _LastUpdated;
            }
            set
            {
                OnLastUpdatedChanging(value);
                ReportPropertyChanging("LastUpdated");
                // Unlike Modality and the view, LastUpdated here is non-nullable, so every
                // MonitoringType carries a timestamp, and an unset one stays at the default
                // DateTime value.
                _LastUpdated = StructuralObject.SetValidValue(value, "LastUpdated");
                ReportPropertyChanged("LastUpdated");
                OnLastUpdatedChanged();
            }
        }
        private global::System.DateTime _LastUpdated;
        partial void OnLastUpdatedChanging(global::System.DateTime value);
        partial void OnLastUpdatedChanged();

        #endregion
    
    }
    
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [EdmEntityTypeAttribute(NamespaceName = "ralvaTra.Patient.Data.PatManModel", Name = "MonitoringUserGroupView")]
    [Serializable()]
    [DataContractAttribute(IsReference = true)]
    public partial class MonitoringUserGroupView : EntityObject
    {
        #region Factory Method

        /// <summary>
        /// Create a new MonitoringUserGroupView object.
        /// </summary>
        /// <param name="userGroupId">Initial value of the UserGroupId property.</param>
        /// <param name="groupName">Initial value of the GroupName property.</param>
        /// <param name="maxConcurrentExams">Initial value of the MaxConcurrentExams property.</param>
        /// <param name="name">Initial value of the Name property.</param>
        /// <param name="examTypeId">Initial value of the ExamTypeId property.</param>
        /// <param name="examTypeName">Initial value of the ExamTypeName property.</param>
        public static MonitoringUserGroupView CreateMonitoringUserGroupView(global::System.Guid userGroupId, global::System.String groupName, global::System.Int32 maxConcurrentExams, global::System.String name, global::System.Guid examTypeId, global::System.String examTypeName)
        {
            // Six properties are marked as key members (UserGroupId, GroupName,
            // MaxConcurrentExams, Name, ExamTypeId and ExamTypeName), and the factory sets exactly
            // those six. Two rows are the same entity only when all six match.
            MonitoringUserGroupView monitoringUserGroupView = new MonitoringUserGroupView();
            monitoringUserGroupView.UserGroupId = userGroupId;
            monitoringUserGroupView.GroupName = groupName;
            monitoringUserGroupView.MaxConcurrentExams = maxConcurrentExams;
            monitoringUserGroupView.Name = name;
            monitoringUserGroupView.ExamTypeId = examTypeId;
            monitoringUserGroupView.ExamTypeName = examTypeName;
            return monitoringUserGroupView;
        }

        #endregion

        #region Primitive Properties

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = true, IsNullable = false)]
        [DataMemberAttribute()]
        public global::System.Guid UserGroupId
        {
            get
            {
                return _UserGroupId;
            }
            set
            {
                // Because the key is made of several members, each of the six key setters has its
                // own guard, so reassigning any unchanged member of a tracked row is harmless.
                if (_UserGroupId != value)
                {
                    OnUserGroupIdChanging(value);
                    ReportPropertyChanging("UserGroupId");
                    _UserGroupId = StructuralObject.SetValidValue(value, "UserGroupId");
                    ReportPropertyChanged("UserGroupId");
                    OnUserGroupIdChanged();
                }
            }
        }
        private global::System.Guid _UserGroupId;
        partial void OnUserGroupIdChanging(global::System.Guid value);
        partial void OnUserGroupIdChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = true, IsNullable = false)]
        [DataMemberAttribute()]
        public global::System.String GroupName
        {
            get
            {
                return _GroupName;
            }
            set
            {
                // String keys are compared with the != operator, which is ordinal and
                // case-sensitive, so "Admins" replacing "admins" counts as a key change and
                // reaches the tracker.
                if (_GroupName != value)
                {
                    OnGroupNameChanging(value);
                    ReportPropertyChanging("GroupName");
                    _GroupName = StructuralObject.SetValidValue(value, false, "GroupName");
                    ReportPropertyChanged("GroupName");
                    OnGroupNameChanged();
                }
            }
        }
        private global::System.String _GroupName;
        partial void OnGroupNameChanging(global::System.String value);
        partial void OnGroupNameChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMemberAttribute()]
        public Nullable<global::System.DateTime> LastUpdated
        {
            get
            {
                return _LastUpdated;
            }
            set
            {
                // LastUpdated is outside the key and nullable, so it can change or be cleared on a
                // tracked row without affecting the row's identity.
                OnLastUpdatedChanging(value);
                ReportPropertyChanging("LastUpdated");
                _LastUpdated = StructuralObject.SetValidValue(value, "LastUpdated");
                ReportPropertyChanged("LastUpdated");
                OnLastUpdatedChanged();
            }
        }
        private Nullable<global::System.DateTime> _LastUpdated;
        partial void OnLastUpdatedChanging(Nullable<global::System.DateTime> value);
        partial void OnLastUpdatedChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Boolean> Deleted
        {
            get
            {
                return _Deleted;
            }
            set
            {
                // Deleted is a nullable bool and can be true, false or null. The setter does not
                // treat any of these specially.
                OnDeletedChanging(value);
                ReportPropertyChanging("Deleted");
                _Deleted = StructuralObject.SetValidValue(value, "Deleted");
                ReportPropertyChanged("Deleted");
                OnDeletedChanged();
            }
        }
        private Nullable<global::System.Boolean> _Deleted;
        partial void OnDeletedChanging(Nullable<global::System.Boolean> value);
        partial void OnDeletedChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Guid> MonitoringTypeId
        {
            get
            {
                return _MonitoringTypeId;
            }
            set
            {
                // MonitoringTypeId is an optional, non-key Guid, and no navigation property ties
                // it to a MonitoringType in this class.
                OnMonitoringTypeIdChanging(value);
                ReportPropertyChanging("MonitoringTypeId");
                _MonitoringTypeId = StructuralObject.SetValidValue(value, "MonitoringTypeId");
                ReportPropertyChanged("MonitoringTypeId");
                OnMonitoringTypeIdChanged();
            }
        }
        private Nullable<global::System.Guid> _MonitoringTypeId;
        partial void OnMonitoringTypeIdChanging(Nullable<global::System.Guid> value);
        partial void OnMonitoringTypeIdChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = true, IsNullable = false)]
        [DataMemberAttribute()]
        public global::System.Int32 MaxConcurrentExams
        {
            get
            {
                return _MaxConcurrentExams;
            }
            set
            {
                // This int is part of the composite key, so it has an equality guard here, unlike
                // the same-named property on MonitoringType.
                if (_MaxConcurrentExams != value)
                {
                    OnMaxConcurrentExamsChanging(value);
                    ReportPropertyChanging("MaxConcurrentExams");
                    _MaxConcurrentExams = StructuralObject.SetValidValue(value, "MaxConcurrentExams");
                    ReportPropertyChanged("MaxConcurrentExams");
                    OnMaxConcurrentExamsChanged();
                }
            }
        }
        private global::System.Int32 _MaxConcurrentExams;
        partial void OnMaxConcurrentExamsChanging(global::System.Int32 value);
        partial void OnMaxConcurrentExamsChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = true, IsNullable = false)]
        [DataMemberAttribute()]
        public global::System.String Name
        {
            get
            {
                return _Name;
            }
            set
            {
                // Name is a required key string. Null throws in SetValidValue, but only after the
                // guard and ReportPropertyChanging have run.
                if (_Name != value)
                {
                    OnNameChanging(value);
                    ReportPropertyChanging("Name");
                    _Name = StructuralObject.SetValidValue(value, false, "Name");
                    ReportPropertyChanged("Name");
                    OnNameChanged();
                }
            }
        }
        private global::System.String _Name;
        partial void OnNameChanging(global::System.String value);
        partial void OnNameChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = true, IsNullable = false)]
        [DataMemberAttribute()]
        public global::System.Guid ExamTypeId
        {
            get
            {
                return _ExamTypeId;
            }
            set
            {
                // ExamTypeId is a key member, so the guard again avoids a key-change notification
                // when the same Guid is assigned.
                if (_ExamTypeId != value)
                {
                    OnExamTypeIdChanging(value);
                    ReportPropertyChanging("ExamTypeId");
                    _ExamTypeId = StructuralObject.SetValidValue(value, "ExamTypeId");
                    ReportPropertyChanged("ExamTypeId");
                    OnExamTypeIdChanged();
                }
            }
        }
        private global::System.Guid _ExamTypeId;
        partial void OnExamTypeIdChanging(global::System.Guid value);
        partial void OnExamTypeIdChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = true, IsNullable = false)]
        [DataMemberAttribute()]
        public global::System.String ExamTypeName
        {
            get
            {
                return _ExamTypeName;
            }
            set
            {
                // ExamTypeName is the last key member. Like GroupName and Name, it must not be
                // null, and comparison is ordinal.
                if (_ExamTypeName != value)
                {
                    OnExamTypeNameChanging(value);
                    ReportPropertyChanging("ExamTypeName");
                    _ExamTypeName = StructuralObject.SetValidValue(value, false, "ExamTypeName");
                    ReportPropertyChanged("ExamTypeName");
                    OnExamTypeNameChanged();
                }
            }
        }
        private global::System.String _ExamTypeName;
        partial void OnExamTypeNameChanging(global::System.String value);
        partial void OnExamTypeNameChanged();
        #endregion
    }

    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [EdmEntityTypeAttribute(NamespaceName="ralvaTra.Patient.Data.PatManModel", Name="Parameter")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public partial class Parameter : EntityObject
    {
        #region Factory Method
    
        /// <summary>
        /// Create a new Parameter object.
        /// </summary>
        /// <param name="parameterId">Initial value of the ParameterId property.</param>
        /// <param name="name">Initial value of the Name property.</param>
        /// <param name="value">Initial value of the Value property.</param>
        public static Parameter CreateParameter(global::System.Guid parameterId, global::System.String name, global::System.String value)
        {
            // The factory sets all three properties, since none is nullable. A null name or value
            // throws before the Parameter is returned.
            Parameter parameter = new Parameter();
            parameter.ParameterId = parameterId;
            parameter.Name = name;
            parameter.Value = value;
            return parameter;
        }
        #endregion
        #region Primitive Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid ParameterId
        {
            get
            {
                return _ParameterId;
            }
            set
            {
                // ParameterId is the only key of Parameter. Name is not part of the key, so two
                // parameters with the same name can coexist as far as this class is concerned.
                if (_ParameterId != value)
                {
                    OnParameterIdChanging(value);
                    ReportPropertyChanging("ParameterId");
                    _ParameterId = StructuralObject.SetValidValue(value, "ParameterId");
                    ReportPropertyChanged("ParameterId");
                    OnParameterIdChanged();
                }
            }
        }
        private global::System.Guid _ParameterId;
        partial void OnParameterIdChanging(global::System.Guid value);
        partial void OnParameterIdChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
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
                // Name is required, and only null is rejected, so an empty name is still accepted.
                _Name = StructuralObject.SetValidValue(value, false, "Name");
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
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String Value
        {
            get
            {
                return _Value;
            }
            set
            {
                OnValueChanging(value);
                ReportPropertyChanging("Value");
                // Value is stored as a non-nullable string. Callers that need a missing value must
                // use some string for it, because null throws here.
                _Value = StructuralObject.SetValidValue(value, false, "Value");
                ReportPropertyChanged("Value");
                OnValueChanged();
            }
        }
        private global::System.String _Value;
        partial void OnValueChanging(global::System.String value);
        partial void OnValueChanged();

        #endregion
    
    }

    #endregion

}
