/*
 * Defines the Entity Framework entity AtlasExamPatientView, which combines patient, visit, exam,
 * bed, assignment and workflow-state values in one flat object of the PatManModel. Its entity key
 * is composite over nine properties, BedName, PatientId, VisitId, ExamId, Archived, BedId,
 * WorkflowStateId, WorkflowStateName and Deleted, and CreateAtlasExamPatientView sets exactly
 * those nine; every other property is declared nullable and starts out null. Key setters compare
 * before reporting, so only real changes reach the change tracker, while non-key setters always
 * raise ReportPropertyChanging and ReportPropertyChanged around the write. Because the remaining
 * values take no part in identity, two instances with equal keys count as the same entity to an
 * object context even if their names, dates or notes differ.
 */
using System;
using System.Data.EntityClient;
using System.Data.Objects;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace ralvaTra.Patient.Data
{
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [DataContract(IsReference=true)]
    [EdmEntityTypeAttribute(NamespaceName="ralvaTra.Patient.Data.PatManModel", Name="AtlasExamPatientView")]
    [Serializable()]
    public class AtlasExamPatientView : EntityObject
    {
        #region Factory Method
    
        /// <summary>
        /// Create a new AtlasExamPatientView object.
        /// </summary>
        /// <param name="bedName">Initial value of the BedName property.</param>
        /// <param name="patientId">Initial value of the PatientId property.</param>
        /// <param name="visitId">Initial value of the VisitId property.</param>
        /// <param name="examId">Initial value of the ExamId property.</param>
        /// <param name="archived">Initial value of the Archived property.</param>
        /// <param name="bedId">Initial value of the BedId property.</param>
        /// <param name="workflowStateId">Initial value of the WorkflowStateId property.</param>
        /// <param name="workflowStateName">Initial value of the WorkflowStateName property.</param>
        /// <param name="deleted">Initial value of the Deleted property.</param>
        public static AtlasExamPatientView CreateAtlasExamPatientView(global::System.String bedName, global::System.Guid patientId, global::System.Guid visitId, global::System.Guid examId, bool archived, global::System.Guid bedId, global::System.Guid workflowStateId, global::System.String workflowStateName, bool deleted)
        {
            // The nine arguments are exactly the key members; the sixteen nullable properties,
            // such as the names, dates, notes and the patient image, are not parameters and remain
            // null until set.
            AtlasExamPatientView atlasExamPatientView = new AtlasExamPatientView();
            atlasExamPatientView.BedName = bedName;
            atlasExamPatientView.PatientId = patientId;
            atlasExamPatientView.VisitId = visitId;
            atlasExamPatientView.ExamId = examId;
            // Example: archived=false equals the field's default of false, so the Archived guard
            // skips its notifications and the field keeps false; archived=true runs the full
            // setter and stores true.
            atlasExamPatientView.Archived = archived;
            atlasExamPatientView.BedId = bedId;
            atlasExamPatientView.WorkflowStateId = workflowStateId;
            atlasExamPatientView.WorkflowStateName = workflowStateName;
            // Deleted is part of the key, so two instances that differ only in Deleted have
            // different keys and are tracked as separate entities.
            atlasExamPatientView.Deleted = deleted;
            return atlasExamPatientView;
        }

        #endregion
        #region Primitive Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.Guid? AssignedToId
        {
            get
            {
                return this._AssignedToId;
            }
            set
            {
                // AssignedToId is a nullable Guid with no equality guard, so assigning null over
                // null still reports a change; null is stored as given.
                this.ReportPropertyChanging("AssignedToId");
                this._AssignedToId = StructuralObject.SetValidValue(value, "AssignedToId");
                this.ReportPropertyChanged("AssignedToId");
            }
        }
        private global::System.Guid? _AssignedToId;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.DateTime? ScheduledDate
        {
            get
            {
                return this._ScheduledDate;
            }
            set
            {
                // ScheduledDate accepts either null or a DateTime, and like the other nullable
                // values it is not set by the factory.
                this.ReportPropertyChanging("ScheduledDate");
                this._ScheduledDate = StructuralObject.SetValidValue(value, "ScheduledDate");
                this.ReportPropertyChanged("ScheduledDate");
            }
        }
        private global::System.DateTime? _ScheduledDate;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String BedName
        {
            get
            {
                return this._BedName;
            }
            set
            {
                // String keys are compared with the string != operator, which compares contents,
                // so assigning an equal string taken from another instance is not treated as a
                // change and reports nothing.
                if (this._BedName != value)
                {
                    this.ReportPropertyChanging("BedName");
                    // The false argument declares BedName non-nullable for SetValidValue, which
                    // matches its role as a key member.
                    this._BedName = StructuralObject.SetValidValue(value, false, "BedName");
                    this.ReportPropertyChanged("BedName");
                }
            }
        }
        private global::System.String _BedName;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String PId
        {
            get
            {
                return this._PId;
            }
            set
            {
                this.ReportPropertyChanging("PId");
                // The true argument lets PId be null; the setter stores any string without
                // checking its format.
                this._PId = StructuralObject.SetValidValue(value, true, "PId");
                this.ReportPropertyChanged("PId");
            }
        }
        private global::System.String _PId;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String LastName
        {
            get
            {
                return this._LastName;
            }
            set
            {
                this.ReportPropertyChanging("LastName");
                // LastName, FirstName and MiddleNames are independent nullable strings; nothing
                // here combines them or keeps them consistent with each other.
                this._LastName = StructuralObject.SetValidValue(value, true, "LastName");
                this.ReportPropertyChanged("LastName");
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
                return this._FirstName;
            }
            set
            {
                this.ReportPropertyChanging("FirstName");
                this._FirstName = StructuralObject.SetValidValue(value, true, "FirstName");
                this.ReportPropertyChanged("FirstName");
            }
        }
        private global::System.String _FirstName;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.DateTime? DateOfBirth
        {
            get
            {
                return this._DateOfBirth;
            }
            set
            {
                this.ReportPropertyChanging("DateOfBirth");
                // DateOfBirth is nullable, and the setter applies no range check, so any DateTime
                // or null is stored.
                this._DateOfBirth = StructuralObject.SetValidValue(value, "DateOfBirth");
                this.ReportPropertyChanged("DateOfBirth");
            }
        }
        private global::System.DateTime? _DateOfBirth;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid PatientId
        {
            get
            {
                return this._PatientId;
            }
            set
            {
                // PatientId is a key member, so the guard keeps reassignment of the same Guid
                // silent and only a different patient id is reported as a change.
                if (this._PatientId != value)
                {
                    this.ReportPropertyChanging("PatientId");
                    this._PatientId = StructuralObject.SetValidValue(value, "PatientId");
                    this.ReportPropertyChanged("PatientId");
                }
            }
        }
        private global::System.Guid _PatientId;
    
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
                // VisitId is guarded the same way as the other key members; only a new value
                // triggers the change notifications.
                if (this._VisitId != value)
                {
                    this.ReportPropertyChanging("VisitId");
                    this._VisitId = StructuralObject.SetValidValue(value, "VisitId");
                    this.ReportPropertyChanged("VisitId");
                }
            }
        }
        private global::System.Guid _VisitId;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String SocialSecurityNumber
        {
            get
            {
                return this._SocialSecurityNumber;
            }
            set
            {
                this.ReportPropertyChanging("SocialSecurityNumber");
                // The setter applies no format check; any string, or null because of the true
                // argument, is stored as given.
                this._SocialSecurityNumber = StructuralObject.SetValidValue(value, true, "SocialSecurityNumber");
                this.ReportPropertyChanged("SocialSecurityNumber");
            }
        }
        private global::System.String _SocialSecurityNumber;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid ExamId
        {
            get
            {
                return this._ExamId;
            }
            set
            {
                // ExamId is one of the nine key members, so on its own it does not identify an
                // instance; the other eight key values must also match.
                if (this._ExamId != value)
                {
                    this.ReportPropertyChanging("ExamId");
                    this._ExamId = StructuralObject.SetValidValue(value, "ExamId");
                    this.ReportPropertyChanged("ExamId");
                }
            }
        }
        private global::System.Guid _ExamId;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.DateTime? RecordedDate
        {
            get
            {
                return this._RecordedDate;
            }
            set
            {
                this.ReportPropertyChanging("RecordedDate");
                // RecordedDate is nullable and independent of ScheduledDate; the setters do not
                // compare or order the two dates.
                this._RecordedDate = StructuralObject.SetValidValue(value, "RecordedDate");
                this.ReportPropertyChanged("RecordedDate");
            }
        }
        private global::System.DateTime? _RecordedDate;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.Int64? Duration
        {
            get
            {
                return this._Duration;
            }
            set
            {
                this.ReportPropertyChanging("Duration");
                // Duration is a nullable Int64 passed to SetValidValue with no range or sign check
                // in the setter.
                this._Duration = StructuralObject.SetValidValue(value, "Duration");
                this.ReportPropertyChanged("Duration");
            }
        }
        private global::System.Int64? _Duration;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public bool Archived
        {
            get
            {
                return this._Archived;
            }
            set
            {
                // For this bool key the guard means setting false on a new instance is a no-op, as
                // traced in the factory, while a switch to true or back is reported.
                if (this._Archived != value)
                {
                    this.ReportPropertyChanging("Archived");
                    this._Archived = StructuralObject.SetValidValue(value, "Archived");
                    this.ReportPropertyChanged("Archived");
                }
            }
        }
        private bool _Archived;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String EId
        {
            get
            {
                return this._EId;
            }
            set
            {
                this.ReportPropertyChanging("EId");
                // EId is a nullable string outside the key, so changing it does not alter the
                // entity's identity.
                this._EId = StructuralObject.SetValidValue(value, true, "EId");
                this.ReportPropertyChanged("EId");
            }
        }
        private global::System.String _EId;
    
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
                this.ReportPropertyChanging("Site");
                // Site is stored as any string or null; the setter does not check it against any
                // list of values.
                this._Site = StructuralObject.SetValidValue(value, true, "Site");
                this.ReportPropertyChanged("Site");
            }
        }
        private global::System.String _Site;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String MiddleNames
        {
            get
            {
                return this._MiddleNames;
            }
            set
            {
                this.ReportPropertyChanging("MiddleNames");
                this._MiddleNames = StructuralObject.SetValidValue(value, true, "MiddleNames");
                this.ReportPropertyChanged("MiddleNames");
            }
        }
        private global::System.String _MiddleNames;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid BedId
        {
            get
            {
                return this._BedId;
            }
            set
            {
                // BedId and BedName are separate key members, so both must match for two instances
                // to share identity.
                if (this._BedId != value)
                {
                    this.ReportPropertyChanging("BedId");
                    this._BedId = StructuralObject.SetValidValue(value, "BedId");
                    this.ReportPropertyChanged("BedId");
                }
            }
        }
        private global::System.Guid _BedId;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String AssignedTo
        {
            get
            {
                return this._AssignedTo;
            }
            set
            {
                this.ReportPropertyChanging("AssignedTo");
                // AssignedTo is a string kept separately from AssignedToId; neither setter updates
                // the other, so keeping them consistent is up to the caller.
                this._AssignedTo = StructuralObject.SetValidValue(value, true, "AssignedTo");
                this.ReportPropertyChanged("AssignedTo");
            }
        }
        private global::System.String _AssignedTo;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid WorkflowStateId
        {
            get
            {
                return this._WorkflowStateId;
            }
            set
            {
                // WorkflowStateId is guarded like the other key members; only a different Guid
                // reaches the change tracker.
                if (this._WorkflowStateId != value)
                {
                    this.ReportPropertyChanging("WorkflowStateId");
                    this._WorkflowStateId = StructuralObject.SetValidValue(value, "WorkflowStateId");
                    this.ReportPropertyChanged("WorkflowStateId");
                }
            }
        }
        private global::System.Guid _WorkflowStateId;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String WorkflowStateName
        {
            get
            {
                return this._WorkflowStateName;
            }
            set
            {
                // Both the state's Guid and its name are key members, so the same state under a
                // different name gives a different key value for the entity.
                if (this._WorkflowStateName != value)
                {
                    this.ReportPropertyChanging("WorkflowStateName");
                    this._WorkflowStateName = StructuralObject.SetValidValue(value, false, "WorkflowStateName");
                    this.ReportPropertyChanged("WorkflowStateName");
                }
            }
        }
        private global::System.String _WorkflowStateName;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String PatientNotes
        {
            get
            {
                return this._PatientNotes;
            }
            set
            {
                this.ReportPropertyChanging("PatientNotes");
                // PatientNotes and ExamNotes are independent nullable strings, each reported on
                // every assignment because non-key setters have no equality guard.
                this._PatientNotes = StructuralObject.SetValidValue(value, true, "PatientNotes");
                this.ReportPropertyChanged("PatientNotes");
            }
        }
        private global::System.String _PatientNotes;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String ExamNotes
        {
            get
            {
                return this._ExamNotes;
            }
            set
            {
                this.ReportPropertyChanging("ExamNotes");
                this._ExamNotes = StructuralObject.SetValidValue(value, true, "ExamNotes");
                this.ReportPropertyChanged("ExamNotes");
            }
        }
        private global::System.String _ExamNotes;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.Byte[] ImageOfPatient
        {
            get
            {
                // Unlike the other getters, this one returns the byte array through
                // StructuralObject.GetValidValue rather than handing back the raw field.
                return StructuralObject.GetValidValue(this._ImageOfPatient);
            }
            set
            {
                this.ReportPropertyChanging("ImageOfPatient");
                // The true argument allows a null image; the setter does not inspect the array's
                // size or content.
                this._ImageOfPatient = StructuralObject.SetValidValue(value, true, "ImageOfPatient");
                this.ReportPropertyChanged("ImageOfPatient");
            }
        }
        private global::System.Byte[] _ImageOfPatient;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public bool Deleted
        {
            get
            {
                return this._Deleted;
            }
            set
            {
                // Deleted is the last key member; the guard keeps an unchanged assignment from
                // reporting anything, as with Archived.
                if (this._Deleted != value)
                {
                    this.ReportPropertyChanging("Deleted");
                    this._Deleted = StructuralObject.SetValidValue(value, "Deleted");
                    this.ReportPropertyChanged("Deleted");
                }
            }
        }
        private bool _Deleted;

        #endregion
    
    
    }
}
