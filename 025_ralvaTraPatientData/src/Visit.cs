/*
 * Defines the Visit entity, which belongs to one patient, has a collection of exams, and carries
 * body measurements, an archived flag, site data, timestamps and a server id. Beyond the mapped
 * columns, it holds an AccessLevel flag set from which ReadOnly, Anonymous and PatientReadOnly are
 * derived, a lazily cached exam count, and a list of VisitPermission entries. These extra values
 * have no model column and travel with the object through DataContract serialization. CopyFrom,
 * used by the IVisitInfo constructor, copies the shared fields from another visit view.
 * Synchronisation reaches the key through an explicit ISyncable.UniqueId, while the public
 * UniqueId returns the key as a string.
 */
namespace ralvaTra.Patient.Data
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data.Objects.DataClasses;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;
    using ralvaTra.Patient.Extensions;

    [Serializable]

    [DataContract(IsReference=true)]
    [EdmEntityTypeAttribute(NamespaceName="ralvaTra.Patient.Data.PatManModel", Name="Visit")]

    public partial class Visit : EntityObject, IVisitInfo, ITwoWaySyncable
    {
        #region Factory Method
    
        /// <summary>
        /// Create a new Visit object.
        /// </summary>
        /// <param name="visitId">Initial value of the VisitId property</param>
        /// <param name="patientId">Initial value of the PatientId property</param>
        /// <param name="archived">Initial value of the Archived property</param>
        /// <param name="height">Initial value of the Height property</param>
        /// <param name="weight">Initial value of the Weight property</param>
        /// <param name="serverId">Initial value of the ServerId property</param>
        public static Visit CreateVisit(global::System.Guid visitId, global::System.Guid patientId, global::System.Boolean archived, global::System.Double height, global::System.Double weight, global::System.Guid serverId)
        {
            // Site, Created, LastUpdated and SiteId are not factory parameters, so they stay null
            // until assigned.
            return new Visit 
            {
                VisitId = visitId, 
                PatientId = patientId, 
                Archived = archived, 
                Height = height, 
                Weight = weight, 
                ServerId = serverId, 
            };
        }

        #endregion
        #region Primitive Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid VisitId
        {
            get
            {
                return this._VisitId;
            }
            set
            {
                // The key setter compares first, so re-assigning the same VisitId, as CopyFrom may
                // do, raises no change events.
                if (this._VisitId != value)
                {
                    this.VisitIdChanging(value);
                    this.ReportPropertyChanging("VisitId");
                    this._VisitId = StructuralObject.SetValidValue(value, "VisitId");
                    this.ReportPropertyChanged("VisitId");
                    this.VisitIdChanged();
                }
            }
        }
        private global::System.Guid _VisitId;
        partial void VisitIdChanging(global::System.Guid value);
        partial void VisitIdChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid PatientId
        {
            get
            {
                return this._PatientId;
            }
            set
            {
                this.PatientIdChanging(value);
                this.ReportPropertyChanging("PatientId");
                this._PatientId = StructuralObject.SetValidValue(value, "PatientId");
                this.ReportPropertyChanged("PatientId");
                this.PatientIdChanged();
            }
        }
        private global::System.Guid _PatientId;
        partial void PatientIdChanging(global::System.Guid value);
        partial void PatientIdChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String Site
        {
            get
            {
                return this._Site;
            }
            set
            {
                this.SiteChanging(value);
                this.ReportPropertyChanging("Site");
                // The true argument allows null, so Site may be cleared; the value is stored as
                // given.
                this._Site = StructuralObject.SetValidValue(value, true, "Site");
                this.ReportPropertyChanged("Site");
                this.SiteChanged();
            }
        }
        private global::System.String _Site;
        partial void SiteChanging(global::System.String value);
        partial void SiteChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Boolean Archived
        {
            get
            {
                return this._Archived;
            }
            set
            {
                this.ArchivedChanging(value);
                this.ReportPropertyChanging("Archived");
                this._Archived = StructuralObject.SetValidValue(value, "Archived");
                this.ReportPropertyChanged("Archived");
                this.ArchivedChanged();
            }
        }
        private global::System.Boolean _Archived;
        partial void ArchivedChanging(global::System.Boolean value);
        partial void ArchivedChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Double Height
        {
            get
            {
                return this._Height;
            }
            set
            {
                this.HeightChanging(value);
                this.ReportPropertyChanging("Height");
                this._Height = StructuralObject.SetValidValue(value, "Height");
                this.ReportPropertyChanged("Height");
                this.HeightChanged();
            }
        }
        private global::System.Double _Height;
        partial void HeightChanging(global::System.Double value);
        partial void HeightChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Double Weight
        {
            get
            {
                return this._Weight;
            }
            set
            {
                this.WeightChanging(value);
                this.ReportPropertyChanging("Weight");
                this._Weight = StructuralObject.SetValidValue(value, "Weight");
                this.ReportPropertyChanged("Weight");
                this.WeightChanged();
            }
        }
        private Double _Weight;
        partial void WeightChanging(Double value);
        partial void WeightChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.DateTime> Created
        {
            get
            {
                return this._Created;
            }
            set
            {
                this.CreatedChanging(value);
                this.ReportPropertyChanging("Created");
                this._Created = StructuralObject.SetValidValue(value, "Created");
                this.ReportPropertyChanged("Created");
                this.CreatedChanged();
            }
        }
        private Nullable<global::System.DateTime> _Created;
        partial void CreatedChanging(Nullable<global::System.DateTime> value);
        partial void CreatedChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.DateTime> LastUpdated
        {
            get
            {
                return this._LastUpdated;
            }
            set
            {
                this.LastUpdatedChanging(value);
                this.ReportPropertyChanging("LastUpdated");
                this._LastUpdated = StructuralObject.SetValidValue(value, "LastUpdated");
                this.ReportPropertyChanged("LastUpdated");
                this.LastUpdatedChanged();
            }
        }
        private Nullable<global::System.DateTime> _LastUpdated;
        partial void LastUpdatedChanging(Nullable<global::System.DateTime> value);
        partial void LastUpdatedChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid ServerId
        {
            get
            {
                return this._ServerId;
            }
            set
            {
                this.ServerIdChanging(value);
                this.ReportPropertyChanging("ServerId");
                this._ServerId = StructuralObject.SetValidValue(value, "ServerId");
                this.ReportPropertyChanged("ServerId");
                this.ServerIdChanged();
            }
        }
        private global::System.Guid _ServerId;
        partial void ServerIdChanging(global::System.Guid value);
        partial void ServerIdChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Guid> SiteId
        {
            get
            {
                return this._SiteId;
            }
            set
            {
                this.SiteIdChanging(value);
                this.ReportPropertyChanging("SiteId");
                this._SiteId = StructuralObject.SetValidValue(value, "SiteId");
                this.ReportPropertyChanged("SiteId");
                this.SiteIdChanged();
            }
        }
        private Nullable<global::System.Guid> _SiteId;
        partial void SiteIdChanging(Nullable<global::System.Guid> value);
        partial void SiteIdChanged();

        /// <summary>
        /// This backing field caches the exam count and is a data member, so a serialized Visit
        /// carries the cached number. A null value means the count has not been taken yet.
        /// </summary>
        [DataMember]
        private int? _examCount;

        /// <summary>
        /// The private list is serialized under the public name VisitPermissions. It carries no EDM
        /// attribute, so it sits outside the mapped model.
        /// </summary>
        [DataMember(Name = "VisitPermissions")]
        private List<VisitPermission> _visitPermissions;


        #endregion


        /// <summary>
        /// This parameterless constructor is what CreateVisit's object initializer and the entity
        /// framework use; it sets nothing, so every field keeps its default.
        /// </summary>
        public Visit()
        { }

        public Visit(IVisitInfo visit)
        {
            // A null visit makes CopyFrom throw NullReferenceException on its first read.
            this.CopyFrom(visit);
        }

        /// <summary>
        /// Eight fields are copied, in this order: VisitId, Site, Archived, Height, Weight,
        /// LastUpdated, ServerId and SiteId. PatientId, Created, AccessLevel, the exam count and
        /// the permission list keep their current values, so a visit built by the IVisitInfo
        /// constructor has an empty PatientId.
        /// </summary>
        public void CopyFrom(IVisitInfo visit)
        {
            // Each assignment goes through the tracked setter, so on an attached entity every
            // copied field except an unchanged VisitId is reported as modified.
            VisitId = visit.VisitId;
            Site = visit.Site;
            Archived = visit.Archived;
            Height = visit.Height;
            Weight = visit.Weight;
            LastUpdated = visit.LastUpdated;
            ServerId = visit.ServerId;
            SiteId = visit.SiteId;
        }

        /// <summary>
        /// The info type is fixed at ExtensionInfoTypes.VisitInfo whatever the visit's data.
        /// </summary>
        public Guid InfoType { get { return ExtensionInfoTypes.VisitInfo; } }
        /// <summary>
        /// The string is the Guid's default format. Code that needs the Guid form goes through the
        /// explicit ISyncable.UniqueId below.
        /// </summary>
        public string UniqueId { get { return VisitId.ToString(); } }

        /// <summary>
        /// AccessLevel is serialized with the object but has no model column; it defaults to the
        /// enum's zero value until something sets it.
        /// </summary>
        [DataMember]
        public AccessLevel AccessLevel { get; set; }
        /// <summary>
        /// A visit counts as read-only whenever the WriteVisit flag is missing, whatever other
        /// flags are set.
        /// </summary>
        public bool ReadOnly { get { return !AccessLevel.HasFlag(AccessLevel.WriteVisit); } }
        /// <summary>
        /// Anonymous is true whenever ReadNonAnonomized is missing.
        /// </summary>
        public bool Anonymous { get { return !AccessLevel.HasFlag(AccessLevel.ReadNonAnonomized); } }
        /// <summary>
        /// This is an exact equality test against the combined value of the eleven listed flags,
        /// not a HasFlag test. It is false only for that exact combination; one missing flag, or
        /// one extra flag outside the list, makes it true.
        /// </summary>
        public bool PatientReadOnly { get { return AccessLevel != (AccessLevel.ReadVisit | AccessLevel.ReadExam | AccessLevel.ReadPatientName | AccessLevel.ReadPatientCodesex | AccessLevel.ReadPatientBirthdate | AccessLevel.ReadPatient | AccessLevel.ReadNonAnonomized | AccessLevel.WriteVisit | AccessLevel.WriteExam | AccessLevel.EditLayout | AccessLevel.WritePatient); } }

        public int ExamCount
        {
            get
            {
                // The first read with no cached value counts the Exams collection through
                // SetExamCount, and later reads return the cached number.
                if (!_examCount.HasValue)
                {
                    SetExamCount();
                }
                // By this point the cache has been filled, so GetValueOrDefault returns the stored
                // count.
                return _examCount.GetValueOrDefault();
            }
            private set { _examCount = value; }
        }

        public void SetExamCount()
        {
            // Count is the number of exams currently in the related collection. The result is
            // cached in _examCount and is only refreshed when this method is called again; later
            // changes to Exams do not update ExamCount.
            ExamCount = Exams.Count;
        }

        public List<VisitPermission> VisitPermissions
        {
            get
            {
                // The list is created on first read, so callers always receive a non-null list,
                // and adding through the getter stores entries in this object.
                if (_visitPermissions == null)
                    _visitPermissions = new List<VisitPermission>();

                return _visitPermissions;
            }
            set
            {
                // Null may be assigned, and the next read then replaces it with a new empty list.
                _visitPermissions = value;
            }
        }

        #region Syncronization

        Guid ISyncable.UniqueId
        {
            // The explicit implementation gives sync code the raw VisitId Guid. Assigning it
            // always throws, so the key can only be changed through VisitId.
            get { return VisitId; }
            set { throw new NotImplementedException(); }
        }

        #endregion

        #region Navigation Properties

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnore()]
        [SoapIgnore()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("ralvaTra.Patient.Data.PatManModel", "FK_Exam_Visit", "Exam")]
        public EntityCollection<Exam> Exams
        {
            get
            {
                // Exams are resolved through the FK_Exam_Visit association; ExamCount and
                // SetExamCount read this collection's Count.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<Exam>("ralvaTra.Patient.Data.PatManModel.FK_Exam_Visit", "Exam");
            }
            set
            {
                // A null assignment is ignored, so the current collection stays.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<Exam>("ralvaTra.Patient.Data.PatManModel.FK_Exam_Visit", "Exam", value);
                }
            }
        }
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnore()]
        [SoapIgnore()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("ralvaTra.Patient.Data.PatManModel", "FK_Visit_Patient", "Patient")]
        public Patient Patient
        {
            get
            {
                // Value is null when no Patient is attached to the reference. Setting Patient
                // writes into the same reference that PatientReference exposes.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Patient>("ralvaTra.Patient.Data.PatManModel.FK_Visit_Patient", "Patient").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Patient>("ralvaTra.Patient.Data.PatManModel.FK_Visit_Patient", "Patient").Value = value;
            }
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<Patient> PatientReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Patient>("ralvaTra.Patient.Data.PatManModel.FK_Visit_Patient", "Patient");
            }
            set
            {
                // As with Exams, null is ignored; a non-null reference is given to
                // InitializeRelatedReference.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<Patient>("ralvaTra.Patient.Data.PatManModel.FK_Visit_Patient", "Patient", value);
                }
            }
        }

        #endregion
    }
}
