/*
 * Defines Entity Framework entity classes for the PatManModel conceptual model: a
 * patient-and-visit view row, workareas, their types, per-workarea Glacier parameters, and links
 * between workflow states and exam types. Each mapped property setter wraps the field write
 * between ReportPropertyChanging and ReportPropertyChanged, so the ObjectContext's change tracker
 * sees every edit. StructuralObject.SetValidValue enforces nullability for string columns. Key
 * setters skip the notifications when the value is unchanged. Workarea adds file-system helpers
 * that build visit-report and exam folder paths under ActivePath and create those folders on disk
 * unless the workarea type is Glacier. Each static Create method builds an entity from its
 * required values through the same setters.
 */
using System;
using System.ComponentModel;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;

namespace ralvaTra.Patient.Data
{
    #region Entities
    
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [Serializable()]
    [EdmEntityTypeAttribute(NamespaceName="ralvaTra.Patient.Data.PatManModel", Name="VisitView")]
    [DataContractAttribute(IsReference=true)]
    public class VisitView : EntityObject
    {

        /// <summary>
        /// Builds a view row from its three key values through the property setters, so each value
        /// goes through change notification. For example, CreateVisitView(p, v, false) with a
        /// non-empty p and v reports changes for PatientId and VisitId. Archived raises nothing,
        /// because false already equals the field's default and the key setter's equality guard
        /// skips it. Every other column stays null.
        /// </summary>
        public static VisitView CreateVisitView(global::System.Guid patientId, global::System.Guid visitId, global::System.Boolean archived)
        {
            return new VisitView(){PatientId=(patientId), VisitId=(visitId), Archived=(archived)};
        }

        #region Primitive Properties
    
        /// <summary>
        /// No Metadata Documentation available.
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
                // The equality guard means re-assigning the current key raises no notifications.
                // Only a real change of the key value is reported to the tracker, so assign keys
                // before the entity is attached to a context.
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
                // Unlike the key setters, this setter has no equality guard. Every assignment,
                // even of the same value, raises both notifications, and on a tracked entity that
                // can mark the column as modified.
                ReportPropertyChanging("Id");
                // Passing true as isNullable lets null through unchanged. The other nullable
                // string columns of this view follow the same pattern.
                _Id = StructuralObject.SetValidValue(value, true, "Id");
                ReportPropertyChanged("Id");
            }
        }
        private global::System.String _Id;
        /// <summary>
        /// No Metadata Documentation available.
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
            }
        }
        private global::System.String _LastName;
        /// <summary>
        /// No Metadata Documentation available.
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
            }
        }
        private global::System.String _FirstName;
        /// <summary>
        /// No Metadata Documentation available.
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
            }
        }
        private global::System.String _MiddleNames;
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.DateTime> DateOfBirth
        {
            get
            {
                return _DateOfBirth;
            }
            set
            {
                ReportPropertyChanging("DateOfBirth");
                // A nullable DateTime passes through SetValidValue unchanged, including null,
                // because only strings and other reference values get a nullability check.
                _DateOfBirth = StructuralObject.SetValidValue(value, "DateOfBirth");
                ReportPropertyChanged("DateOfBirth");
            }
        }
        private Nullable<global::System.DateTime> _DateOfBirth;
        /// <summary>
        /// No Metadata Documentation available.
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
        /// No Metadata Documentation available.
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
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid VisitId
        {
            get
            {
                return _VisitId;
            }
            set
            {
                // VisitId is the second part of the composite key and uses the same guard as
                // PatientId, so the row's identity is only reported when the GUID actually
                // differs.
                if (_VisitId != value)
                {
                    ReportPropertyChanging("VisitId");
                    _VisitId = StructuralObject.SetValidValue(value, "VisitId");
                    ReportPropertyChanged("VisitId");
                }
            }
        }
        private global::System.Guid _VisitId;
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String Site
        {
            get
            {
                return _Site;
            }
            set
            {
                ReportPropertyChanging("Site");
                _Site = StructuralObject.SetValidValue(value, true, "Site");
                ReportPropertyChanged("Site");
            }
        }
        private global::System.String _Site;
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Boolean Archived
        {
            get
            {
                return _Archived;
            }
            set
            {
                // Archived is the third key part. The key therefore permits two rows with the same
                // PatientId and VisitId that differ only in Archived. Changing this flag on a row
                // changes its identity, not just a data column.
                if (_Archived != value)
                {
                    ReportPropertyChanging("Archived");
                    _Archived = StructuralObject.SetValidValue(value, "Archived");
                    ReportPropertyChanged("Archived");
                }
            }
        }
        private global::System.Boolean _Archived;
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.DateTime> Created
        {
            get
            {
                return _Created;
            }
            set
            {
                ReportPropertyChanging("Created");
                // Created is nullable, so null is stored as is. Like the other non-key setters, it
                // reports a change even when the same value is assigned again.
                _Created = StructuralObject.SetValidValue(value, "Created");
                ReportPropertyChanged("Created");
            }
        }
        private Nullable<global::System.DateTime> _Created;

        #endregion

        /// <summary>
        /// AccessLevel has no EdmScalarProperty attribute, so it is not mapped to the model and the
        /// context neither loads nor tracks it. The DataMember attribute still carries it through
        /// data-contract serialization. After a query it holds its default value until code sets
        /// it.
        /// </summary>
        [DataMemberAttribute]
        public Extensions.AccessLevel AccessLevel { get; set; }

        /// <summary>
        /// This name is computed from AccessLevel on each read by the AccessLevels lookup. It has
        /// no DataMember attribute, so it is not serialized; a receiver using this class recomputes
        /// it from the transmitted AccessLevel.
        /// </summary>
        public string AccessLevelName
        {
            get { return Extensions.AccessLevels.GetAccessLevelName(AccessLevel); }
        }

    }
    
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [Serializable()]
    [EdmEntityTypeAttribute(NamespaceName="ralvaTra.Patient.Data.PatManModel", Name="Workarea")]
    [DataContractAttribute(IsReference=true)]
    [System.Diagnostics.DebuggerDisplay("Path = {Path}, SiteId = {SiteId}")]
    public class Workarea : EntityObject, ITwoWaySyncable, ISyncable
    {

        /// <summary>
        /// Sets the five non-nullable columns through their setters. Path is required, so a null
        /// path throws a ConstraintException here rather than at save time. Label, SiteId,
        /// VideoDirectory and the other nullable columns start null.
        /// </summary>
        public static Workarea CreateWorkarea(global::System.Guid workareaId, global::System.Guid workareaTypeId, global::System.String path, global::System.Int32 priority, global::System.Guid serverId)
        {
            return new Workarea(){WorkareaId=(workareaId), WorkareaTypeId=(workareaTypeId), Path=(path), Priority=(priority), ServerId=(serverId)};
        }

        #region Primitive Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid WorkareaId
        {
            get
            {
                return _WorkareaId;
            }
            set
            {
                // WorkareaId is the sole key. The guard skips notifications when the same id is
                // assigned again, which also makes UniqueId stable across round trips.
                if (_WorkareaId != value)
                {
                    ReportPropertyChanging("WorkareaId");
                    _WorkareaId = StructuralObject.SetValidValue(value, "WorkareaId");
                    ReportPropertyChanged("WorkareaId");
                }
            }
        }
        private global::System.Guid _WorkareaId;
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid WorkareaTypeId
        {
            get
            {
                return _WorkareaTypeId;
            }
            set
            {
                // WorkareaTypeId is a plain required column without an equality guard. The path
                // helpers compare it with WorkareaTypes.Glacier to decide whether to create
                // folders, so changing it changes whether those helpers touch the disk.
                ReportPropertyChanging("WorkareaTypeId");
                _WorkareaTypeId = StructuralObject.SetValidValue(value, "WorkareaTypeId");
                ReportPropertyChanged("WorkareaTypeId");
            }
        }
        private global::System.Guid _WorkareaTypeId;
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String Path
        {
            get
            {
                return _Path;
            }
            set
            {
                ReportPropertyChanging("Path");
                // Passing false marks Path as required, so SetValidValue throws on null. An empty
                // or whitespace string still passes here and is only caught later by the
                // IsNullOrWhiteSpace checks in the path helpers.
                _Path = StructuralObject.SetValidValue(value, false, "Path");
                ReportPropertyChanged("Path");
            }
        }
        private global::System.String _Path;
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 Priority
        {
            get
            {
                return _Priority;
            }
            set
            {
                ReportPropertyChanging("Priority");
                _Priority = StructuralObject.SetValidValue(value, "Priority");
                ReportPropertyChanged("Priority");
            }
        }
        private global::System.Int32 _Priority;
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String Label
        {
            get
            {
                return _Label;
            }
            set
            {
                ReportPropertyChanging("Label");
                // Label is optional; PathAndLabel appends it after the path only when it holds
                // non-whitespace text.
                _Label = StructuralObject.SetValidValue(value, true, "Label");
                ReportPropertyChanged("Label");
            }
        }
        private global::System.String _Label;
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Boolean> Disconnected
        {
            get
            {
                return _Disconnected;
            }
            set
            {
                ReportPropertyChanging("Disconnected");
                // Disconnected is a nullable boolean with three states (null, true, false), so
                // readers must decide how to treat null themselves.
                _Disconnected = StructuralObject.SetValidValue(value, "Disconnected");
                ReportPropertyChanged("Disconnected");
            }
        }
        private Nullable<global::System.Boolean> _Disconnected;
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Boolean> Current
        {
            get
            {
                return _Current;
            }
            set
            {
                ReportPropertyChanging("Current");
                _Current = StructuralObject.SetValidValue(value, "Current");
                ReportPropertyChanged("Current");
            }
        }
        private Nullable<global::System.Boolean> _Current;
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String VideoDirectory
        {
            get
            {
                return _VideoDirectory;
            }
            set
            {
                ReportPropertyChanging("VideoDirectory");
                _VideoDirectory = StructuralObject.SetValidValue(value, true, "VideoDirectory");
                ReportPropertyChanged("VideoDirectory");
            }
        }
        private global::System.String _VideoDirectory;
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
                ReportPropertyChanging("LastUpdated");
                _LastUpdated = StructuralObject.SetValidValue(value, "LastUpdated");
                ReportPropertyChanged("LastUpdated");
            }
        }
        private Nullable<global::System.DateTime> _LastUpdated;
        /// <summary>
        /// No Metadata Documentation available.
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
                // ServerId is required, but SetValidValue checks only nullability, so Guid.Empty
                // is accepted like any other GUID.
                _ServerId = StructuralObject.SetValidValue(value, "ServerId");
                ReportPropertyChanged("ServerId");
            }
        }
        private global::System.Guid _ServerId;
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
                ReportPropertyChanging("SiteId");
                // SiteId is optional. The debugger display for a workarea shows it alongside Path,
                // and null shows there as an empty value.
                _SiteId = StructuralObject.SetValidValue(value, "SiteId");
                ReportPropertyChanged("SiteId");
            }
        }
        private Nullable<global::System.Guid> _SiteId;

        #endregion


        #region Navigation Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.Xml.Serialization.SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("ralvaTra.Patient.Data.PatManModel", "FK_Workarea_WorkareaType", "WorkareaType")]
        public WorkareaType WorkareaType
        {
            get
            {
                // Reads the related WorkareaType through the relationship manager, using the
                // FK_Workarea_WorkareaType association and its WorkareaType end. Value is null
                // until the related entity has been loaded or attached, whatever WorkareaTypeId
                // holds.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<WorkareaType>("ralvaTra.Patient.Data.PatManModel.FK_Workarea_WorkareaType", "WorkareaType").Value;
            }
            // Assigning replaces the entity on the same association end, and assigning null clears
            // the relationship.
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<WorkareaType>("ralvaTra.Patient.Data.PatManModel.FK_Workarea_WorkareaType", "WorkareaType").Value = value;
            }
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<WorkareaType> WorkareaTypeReference
        {
            get
            {
                // Exposes the EntityReference itself, so callers can check IsLoaded or call Load
                // before reading WorkareaType.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<WorkareaType>("ralvaTra.Patient.Data.PatManModel.FK_Workarea_WorkareaType", "WorkareaType");
            }
            set
            {
                // A null assignment is ignored and the current reference stays in place. A
                // non-null reference is installed through InitializeRelatedReference, which lets a
                // reference produced by serialization be attached to this entity.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<WorkareaType>("ralvaTra.Patient.Data.PatManModel.FK_Workarea_WorkareaType", "WorkareaType", value);
                }
            }
        }

        #endregion

        public string PathAndLabel
        {
            get {
                // Builds the text shown for the workarea. With Path D:\wa and Label Main the
                // result is D:\wa (Main). With a null, empty or whitespace Label it is just D:\wa.
                return string.IsNullOrWhiteSpace(Label) 
                    ? Path : string.Format("{0} ({1})", Path, Label);
            }
        }

        /// <summary>
        /// Every path helper below builds from ActivePath rather than Path, so a subclass can
        /// redirect all of its folders by overriding this one property. Here it returns Path
        /// unchanged.
        /// </summary>
        public virtual string ActivePath
        {
            get { return Path; }
        }

        #region ITwoWaySyncable & ISyncable

        public Guid UniqueId
        {
            // The sync identity is simply the primary key WorkareaId, so two Workarea objects with
            // the same key count as the same item.
            get { return WorkareaId; }
            set { throw new NotImplementedException(); }
        }

        #endregion
        #region Utility Functions

        /// <summary>
        /// Returns ActivePath\Reports\{visitId}. For any workarea type other than Glacier it also
        /// creates that folder and its parents. Directory.CreateDirectory does nothing for folders
        /// that already exist, so repeated calls return the same path without error.
        /// </summary>
        public string GetVisitReportsPath(Guid visitId)
        {
            // This check runs before any path is built. An empty base would make Path.Combine
            // return a relative Reports\... path resolved against the working directory, and a
            // null one would make Combine throw.
            if (string.IsNullOrWhiteSpace(ActivePath)) throw new InvalidOperationException("The workarea path hasn't been set");
            // For Glacier workareas nothing is created on disk; only the path string is built and
            // returned.
            if (WorkareaTypeId != WorkareaTypes.Glacier)
                System.IO.Directory.CreateDirectory(ActivePath);

            // Guid.ToString() gives the 36-character hyphenated form. For ActivePath D:\wa the
            // result is D:\wa\Reports\ followed by that form of visitId.
            var visitReportsPath = System.IO.Path.Combine(ActivePath, "Reports", visitId.ToString());
            if (WorkareaTypeId != WorkareaTypes.Glacier)
                System.IO.Directory.CreateDirectory(visitReportsPath);
            return visitReportsPath;
        }

        /// <summary>
        /// Convenience overload that reads ExamId and VisitId from the exam. A null exam throws a
        /// NullReferenceException before the ActivePath check runs.
        /// </summary>
        public string GetExamPath(Exam exam, bool reportPath = false)
        {
            return GetExamPath(exam.ExamId, exam.VisitId, reportPath);
        }

        /// <summary>
        /// Returns the exam's folder and, unless the type is Glacier, creates it. With reportPath
        /// true the folder sits inside the one GetVisitReportsPath returns for the same visit.
        /// Otherwise it sits directly under ActivePath\{visitId}.
        /// </summary>
        public string GetExamPath(Guid examId, Guid visitId, bool reportPath = false)
        {
            if (string.IsNullOrWhiteSpace(ActivePath)) throw new InvalidOperationException("The workarea path hasn't been set");
            if (WorkareaTypeId != WorkareaTypes.Glacier)
                System.IO.Directory.CreateDirectory(ActivePath);
            // With GUID arguments this call resolves to the private GUID overload, not the virtual
            // Exam overload.
            var examPath = _GetExamPath(examId, visitId, reportPath);
            if (WorkareaTypeId != WorkareaTypes.Glacier)
                System.IO.Directory.CreateDirectory(examPath);
            return examPath;
        }

        /// <summary>
        /// Forwards the exam's ids to the private GUID overload, so it yields the same folder
        /// layout as GetExamPath but never creates anything on disk.
        /// </summary>
        protected virtual string _GetExamPath(Exam exam, bool reportPath)
        {
            return _GetExamPath(exam.ExamId, exam.VisitId, reportPath);
        }

        /// <summary>
        /// Builds the path without touching the disk. With ActivePath D:\wa, visit V and exam E it
        /// yields D:\wa\V\E, or D:\wa\Reports\V\E when reportPath is true.
        /// </summary>
        private string _GetExamPath(Guid examId, Guid visitId, bool reportPath)
        {
            // ActivePath is read once, so both branches share the same base even if an override
            // computes it afresh on each call.
            var basePath = ActivePath;
            var examPath = System.IO.Path.Combine(basePath, visitId.ToString(), examId.ToString());
            // The report branch replaces the default path instead of extending it, so the two
            // layouts never nest inside each other.
            if (reportPath)
                examPath = System.IO.Path.Combine(basePath, "Reports", visitId.ToString(), examId.ToString());
            return examPath;
        }

        #endregion
    }
    
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [Serializable()]
    [EdmEntityTypeAttribute(NamespaceName="ralvaTra.Patient.Data.PatManModel", Name="WorkareaGlacierParameter")]
    [DataContractAttribute(IsReference=true)]
    public class WorkareaGlacierParameter : EntityObject
    {

        /// <summary>
        /// Requires every non-nullable column. RegionId, VaultId, AccessKey and SecretAccessKey go
        /// through setters that throw a ConstraintException on null, so passing null for any of
        /// them fails inside this factory. CustomerAccount stays null.
        /// </summary>
        public static WorkareaGlacierParameter CreateWorkareaGlacierParameter(global::System.Guid workareaId, global::System.String regionId, global::System.String vaultId, global::System.String accessKey, global::System.String secretAccessKey, global::System.Boolean customerVault)
        {
            return new WorkareaGlacierParameter(){WorkareaId=(workareaId), RegionId=(regionId), VaultId=(vaultId), AccessKey=(accessKey), SecretAccessKey=(secretAccessKey), CustomerVault=(customerVault)};
        }

        #region Primitive Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid WorkareaId
        {
            get
            {
                return _WorkareaId;
            }
            set
            {
                // WorkareaId is the whole key, so the entity set holds at most one parameter row
                // per WorkareaId value.
                if (_WorkareaId != value)
                {
                    ReportPropertyChanging("WorkareaId");
                    _WorkareaId = StructuralObject.SetValidValue(value, "WorkareaId");
                    ReportPropertyChanged("WorkareaId");
                }
            }
        }
        private global::System.Guid _WorkareaId;
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String RegionId
        {
            get
            {
                return _RegionId;
            }
            set
            {
                ReportPropertyChanging("RegionId");
                // Passing false makes RegionId required: null throws, while an empty string
                // passes. VaultId, AccessKey and SecretAccessKey below follow the same rule.
                _RegionId = StructuralObject.SetValidValue(value, false, "RegionId");
                ReportPropertyChanged("RegionId");
            }
        }
        private global::System.String _RegionId;
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String VaultId
        {
            get
            {
                return _VaultId;
            }
            set
            {
                ReportPropertyChanging("VaultId");
                _VaultId = StructuralObject.SetValidValue(value, false, "VaultId");
                ReportPropertyChanged("VaultId");
            }
        }
        private global::System.String _VaultId;
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String AccessKey
        {
            get
            {
                return _AccessKey;
            }
            set
            {
                ReportPropertyChanging("AccessKey");
                _AccessKey = StructuralObject.SetValidValue(value, false, "AccessKey");
                ReportPropertyChanged("AccessKey");
            }
        }
        private global::System.String _AccessKey;
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String SecretAccessKey
        {
            get
            {
                return _SecretAccessKey;
            }
            set
            {
                ReportPropertyChanging("SecretAccessKey");
                _SecretAccessKey = StructuralObject.SetValidValue(value, false, "SecretAccessKey");
                ReportPropertyChanged("SecretAccessKey");
            }
        }
        private global::System.String _SecretAccessKey;
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Boolean CustomerVault
        {
            get
            {
                return _CustomerVault;
            }
            set
            {
                ReportPropertyChanging("CustomerVault");
                // CustomerVault is a required boolean, so it always holds true or false and
                // defaults to false until set.
                _CustomerVault = StructuralObject.SetValidValue(value, "CustomerVault");
                ReportPropertyChanged("CustomerVault");
            }
        }
        private global::System.Boolean _CustomerVault;
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String CustomerAccount
        {
            get
            {
                return _CustomerAccount;
            }
            set
            {
                ReportPropertyChanging("CustomerAccount");
                // CustomerAccount is the only optional string here; null passes through.
                _CustomerAccount = StructuralObject.SetValidValue(value, true, "CustomerAccount");
                ReportPropertyChanged("CustomerAccount");
            }
        }
        private global::System.String _CustomerAccount;

        #endregion

    }
    
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [Serializable()]
    [EdmEntityTypeAttribute(NamespaceName="ralvaTra.Patient.Data.PatManModel", Name="WorkareaType")]
    [DataContractAttribute(IsReference=true)]
    public class WorkareaType : EntityObject
    {

        /// <summary>
        /// Builds a workarea type row from its key and name. The name setter throws a
        /// ConstraintException if the name is null.
        /// </summary>
        public static WorkareaType CreateWorkareaType(global::System.Guid workareaTypeId, global::System.String workareaTypeName)
        {
            return new WorkareaType(){WorkareaTypeId=(workareaTypeId), WorkareaTypeName=(workareaTypeName)};
        }

        #region Primitive Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid WorkareaTypeId
        {
            get
            {
                return _WorkareaTypeId;
            }
            set
            {
                // Same key guard as the other entities: the same id assigned again raises no
                // notification.
                if (_WorkareaTypeId != value)
                {
                    ReportPropertyChanging("WorkareaTypeId");
                    _WorkareaTypeId = StructuralObject.SetValidValue(value, "WorkareaTypeId");
                    ReportPropertyChanged("WorkareaTypeId");
                }
            }
        }
        private global::System.Guid _WorkareaTypeId;
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String WorkareaTypeName
        {
            get
            {
                return _WorkareaTypeName;
            }
            set
            {
                ReportPropertyChanging("WorkareaTypeName");
                // WorkareaTypeName is required, so null throws while an empty string is accepted.
                _WorkareaTypeName = StructuralObject.SetValidValue(value, false, "WorkareaTypeName");
                ReportPropertyChanged("WorkareaTypeName");
            }
        }
        private global::System.String _WorkareaTypeName;

        #endregion

    }
    
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [Serializable()]
    [EdmEntityTypeAttribute(NamespaceName="ralvaTra.Patient.Data.PatManModel", Name="Workflow2ExamType")]
    [DataContractAttribute(IsReference=true)]
    public class Workflow2ExamType : EntityObject
    {

        /// <summary>
        /// Sets both key parts and the required WorkflowOrder. PatientApplicationId and
        /// ReportTypeId start null.
        /// </summary>
        public static Workflow2ExamType CreateWorkflow2ExamType(global::System.Guid workflowStateId, global::System.Guid examTypeId, global::System.Int32 workflowOrder)
        {
            return new Workflow2ExamType(){WorkflowStateId=(workflowStateId), ExamTypeId=(examTypeId), WorkflowOrder=(workflowOrder)};
        }

        #region Primitive Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid WorkflowStateId
        {
            get
            {
                return _WorkflowStateId;
            }
            set
            {
                // WorkflowStateId and ExamTypeId together form the key, so a given exam type
                // appears at most once per workflow state.
                if (_WorkflowStateId != value)
                {
                    ReportPropertyChanging("WorkflowStateId");
                    _WorkflowStateId = StructuralObject.SetValidValue(value, "WorkflowStateId");
                    ReportPropertyChanged("WorkflowStateId");
                }
            }
        }
        private global::System.Guid _WorkflowStateId;
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid ExamTypeId
        {
            get
            {
                return _ExamTypeId;
            }
            set
            {
                if (_ExamTypeId != value)
                {
                    ReportPropertyChanging("ExamTypeId");
                    _ExamTypeId = StructuralObject.SetValidValue(value, "ExamTypeId");
                    ReportPropertyChanged("ExamTypeId");
                }
            }
        }
        private global::System.Guid _ExamTypeId;
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Guid> PatientApplicationId
        {
            get
            {
                return _PatientApplicationId;
            }
            set
            {
                ReportPropertyChanging("PatientApplicationId");
                // The nullable GUID passes through unchanged, so null is stored as a missing
                // value.
                _PatientApplicationId = StructuralObject.SetValidValue(value, "PatientApplicationId");
                ReportPropertyChanged("PatientApplicationId");
            }
        }
        private Nullable<global::System.Guid> _PatientApplicationId;
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Guid> ReportTypeId
        {
            get
            {
                return _ReportTypeId;
            }
            set
            {
                ReportPropertyChanging("ReportTypeId");
                _ReportTypeId = StructuralObject.SetValidValue(value, "ReportTypeId");
                ReportPropertyChanged("ReportTypeId");
            }
        }
        private Nullable<global::System.Guid> _ReportTypeId;
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 WorkflowOrder
        {
            get
            {
                return _WorkflowOrder;
            }
            set
            {
                ReportPropertyChanging("WorkflowOrder");
                // WorkflowOrder is a required int. SetValidValue applies no range check, so zero
                // and negative values are accepted as given.
                _WorkflowOrder = StructuralObject.SetValidValue(value, "WorkflowOrder");
                ReportPropertyChanged("WorkflowOrder");
            }
        }
        private global::System.Int32 _WorkflowOrder;

        #endregion

    }

    #endregion

    
}
