/*
 * Defines the ExamPeriod entity, one numbered period of an exam whose key is ExamId together with
 * PeriodNumber. It carries durations, optional limits, a criteria code and start and end times.
 * Every scalar setter wraps its write between ReportPropertyChanging and ReportPropertyChanged so
 * that Entity Framework change tracking and PropertyChanged listeners see each assignment. The
 * related Exam, CptCodes and Exclusions are not stored in fields; each access looks them up
 * through the RelationshipManager by relationship and role name. CreateExamPeriod fills in the
 * non-nullable columns, and callers set the nullable ones afterwards.
 */
namespace ralvaTra.Patient.Data
{
    using System;
    using System.ComponentModel;
    using System.Data.Objects.DataClasses;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;

    /// <summary>
    /// There are no comments for ExamPeriod in the schema.
    /// </summary>
    /// <KeyProperties>
    /// ExamId, PeriodNumber
    /// </KeyProperties>
    [EdmEntityTypeAttribute(NamespaceName = "ralvaTra.Patient.Data.PatManModel", Name = "ExamPeriod")]
    [Serializable()]
    [DataContractAttribute(IsReference = true)]
    public class ExamPeriod : EntityObject
    {
        /// <summary>
        /// _ExamId and _PeriodNumber together form the entity key; an exam can therefore hold
        /// several periods that differ only in PeriodNumber, for example periods 1 and 2 of the
        /// same ExamId.
        /// </summary>
        private System.Guid _ExamId;
        private Int32 _PeriodNumber;
        private Int64 _Duration;
        private Int64 _MaxInspectionInterval;
        /// <summary>
        /// These two fields are the only ones in this type that may hold null; CreateExamPeriod
        /// never assigns them, so a new period starts with both null.
        /// </summary>
        private Nullable<Int32> _MaxConcurrentPatients;
        private System.Nullable<Double> _PatientOnCameraRatio;
        private Int32 _CriteriaMetEnum;
        private DateTime _PeriodStart;
        private DateTime _PeriodEnd;

        /// <summary>
        /// Create a new ExamPeriod object.
        /// </summary>
        /// <param name="examId">Initial value of the ExamId property.</param>
        /// <param name="periodNumber">Initial value of the PeriodNumber property.</param>
        /// <param name="duration">Initial value of the Duration property.</param>
        /// <param name="maxInspectionInterval">Initial value of the MaxInspectionInterval property.</param>
        /// <param name="criteriaMetEnum">Initial value of the CriteriaMetEnum property.</param>
        /// <param name="periodStart">Initial value of the PeriodStart property.</param>
        /// <param name="periodEnd">Initial value of the PeriodEnd property.</param>
        public static ExamPeriod CreateExamPeriod(global::System.Guid examId, global::System.Int32 periodNumber, global::System.Int64 duration, global::System.Int64 maxInspectionInterval, global::System.Int32 criteriaMetEnum, global::System.DateTime periodStart, global::System.DateTime periodEnd)
        {
            // Each value is assigned through its property setter rather than the field, so every
            // assignment is reported as a change on the new, still-detached object.
            ExamPeriod examPeriod = new ExamPeriod();
            examPeriod.ExamId = examId;
            examPeriod.PeriodNumber = periodNumber;
            examPeriod.Duration = duration;
            examPeriod.MaxInspectionInterval = maxInspectionInterval;
            examPeriod.CriteriaMetEnum = criteriaMetEnum;
            examPeriod.PeriodStart = periodStart;
            examPeriod.PeriodEnd = periodEnd;
            return examPeriod;
        }
        #region Primitive Properties
        /// <summary>
        /// There are no comments for ExamId in the schema.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = true, IsNullable = false)]
        [DataMemberAttribute()]
        public global::System.Guid ExamId
        {
            get
            {
                return _ExamId;
            }
            set
            {
                // Key setters return without reporting when the value is unchanged, so assigning
                // the current key again has no effect; Entity Framework rejects a different key
                // value on an entity that is attached to a context.
                if (_ExamId != value)
                {
                    // Changing has to be reported before the field is written and Changed after
                    // it, so the tracker can capture the old value first; reversing the order
                    // would record the new value as the original.
                    ReportPropertyChanging("ExamId");
                    _ExamId = StructuralObject.SetValidValue(value, "ExamId");
                    ReportPropertyChanged("ExamId");
                }
            }
        }
        /// <summary>
        /// There are no comments for PeriodNumber in the schema.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = true, IsNullable = false)]
        [DataMemberAttribute()]
        public global::System.Int32 PeriodNumber
        {
            get
            {
                return _PeriodNumber;
            }
            set
            {
                // Same guard as ExamId, because PeriodNumber is the second half of the composite
                // key.
                if (_PeriodNumber != value)
                {
                    ReportPropertyChanging("PeriodNumber");
                    _PeriodNumber = StructuralObject.SetValidValue(value, "PeriodNumber");
                    ReportPropertyChanged("PeriodNumber");
                }
            }
        }
        /// <summary>
        /// There are no comments for Duration in the schema.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMemberAttribute()]
        public global::System.Int64 Duration
        {
            get
            {
                return _Duration;
            }
            set
            {
                // Non-key setters have no equality check, so assigning the same Duration again
                // still goes through change reporting and can mark the property modified.
                ReportPropertyChanging("Duration");
                _Duration = StructuralObject.SetValidValue(value, "Duration");
                ReportPropertyChanged("Duration");
            }
        }
        /// <summary>
        /// There are no comments for MaxInspectionInterval in the schema.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMemberAttribute()]
        public global::System.Int64 MaxInspectionInterval
        {
            get
            {
                return _MaxInspectionInterval;
            }
            set
            {
                // For a non-nullable value type, SetValidValue hands the value back unchanged; no
                // range check is applied, so zero or negative intervals are stored as given.
                ReportPropertyChanging("MaxInspectionInterval");
                _MaxInspectionInterval = StructuralObject.SetValidValue(value, "MaxInspectionInterval");
                ReportPropertyChanged("MaxInspectionInterval");
            }
        }
        /// <summary>
        /// There are no comments for MaxConcurrentPatients in the schema.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMemberAttribute()]
        public System.Nullable<global::System.Int32> MaxConcurrentPatients
        {
            get
            {
                return _MaxConcurrentPatients;
            }
            set
            {
                // The column is nullable, so null is accepted here and clears the limit.
                ReportPropertyChanging("MaxConcurrentPatients");
                _MaxConcurrentPatients = StructuralObject.SetValidValue(value, "MaxConcurrentPatients");
                ReportPropertyChanged("MaxConcurrentPatients");
            }
        }
        /// <summary>
        /// There are no comments for PatientOnCameraRatio in the schema.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMemberAttribute()]
        public System.Nullable<global::System.Double> PatientOnCameraRatio
        {
            get
            {
                return _PatientOnCameraRatio;
            }
            set
            {
                ReportPropertyChanging("PatientOnCameraRatio");
                // Any double is stored, including NaN or values outside 0 to 1; nothing here
                // bounds the ratio.
                _PatientOnCameraRatio = StructuralObject.SetValidValue(value, "PatientOnCameraRatio");
                ReportPropertyChanged("PatientOnCameraRatio");
            }
        }
        /// <summary>
        /// There are no comments for CriteriaMetEnum in the schema.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMemberAttribute()]
        public global::System.Int32 CriteriaMetEnum
        {
            get
            {
                return _CriteriaMetEnum;
            }
            set
            {
                // Kept as a plain Int32; nothing here checks that the number matches a defined
                // enum member.
                ReportPropertyChanging("CriteriaMetEnum");
                _CriteriaMetEnum = StructuralObject.SetValidValue(value, "CriteriaMetEnum");
                ReportPropertyChanged("CriteriaMetEnum");
            }
        }
        /// <summary>
        /// There are no comments for PeriodStart in the schema.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMemberAttribute()]
        public global::System.DateTime PeriodStart
        {
            get
            {
                return _PeriodStart;
            }
            set
            {
                // PeriodStart and PeriodEnd are set independently, and neither setter compares
                // them, so the order of the two assignments does not matter to this class.
                ReportPropertyChanging("PeriodStart");
                _PeriodStart = StructuralObject.SetValidValue(value, "PeriodStart");
                ReportPropertyChanged("PeriodStart");
            }
        }
        /// <summary>
        /// There are no comments for PeriodEnd in the schema.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMemberAttribute()]
        public global::System.DateTime PeriodEnd
        {
            get
            {
                return _PeriodEnd;
            }
            set
            {
                ReportPropertyChanging("PeriodEnd");
                _PeriodEnd = StructuralObject.SetValidValue(value, "PeriodEnd");
                ReportPropertyChanged("PeriodEnd");
            }
        }
        #endregion
        #region Navigation Properties
    
        /// <summary>
        /// There are no comments for ExamReference in the schema.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("ralvaTra.Patient.Data.PatManModel", "FK_ExamPeriods_Exam", "Exam")]
        public Exam Exam
        {
            get
            {
                // Resolves the single related Exam by the relationship name FK_ExamPeriods_Exam
                // and the role Exam; Value is null when no Exam is loaded or attached, and
                // assigning it replaces the related end.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Exam>("ralvaTra.Patient.Data.PatManModel.FK_ExamPeriods_Exam", "Exam").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Exam>("ralvaTra.Patient.Data.PatManModel.FK_ExamPeriods_Exam", "Exam").Value = value;
            }
        }
        /// <summary>
        /// Gets or sets the ExamReference for this ExamPeriod.
        /// </summary>
        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<Exam> ExamReference
        {
            get
            {
                // Returns the EntityReference itself rather than the Exam, so callers can load it
                // or inspect it without dereferencing Value.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Exam>("ralvaTra.Patient.Data.PatManModel.FK_ExamPeriods_Exam", "Exam");
            }
            set
            {
                // A null assignment is ignored; a non-null reference is installed as the
                // relationship end, which lets the DataMember-marked reference be restored when
                // the entity is deserialized.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<Exam>("ralvaTra.Patient.Data.PatManModel.FK_ExamPeriods_Exam", "Exam", value);
                }
            }
        }
        /// <summary>
        /// There are no comments for CptCodes in the schema.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("ralvaTra.Patient.Data.PatManModel", "ExamPeriod2CptCode", "CptCode")]
        public EntityCollection<CptCode> CptCodes
        {
            get
            {
                // Returns the many-side collection for the ExamPeriod2CptCode relationship; the
                // RelationshipManager owns the instance, and adding to or removing from it changes
                // the relationship.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<CptCode>("ralvaTra.Patient.Data.PatManModel.ExamPeriod2CptCode", "CptCode");
            }
            set
            {
                // Null is ignored here as well, so a serializer that sends no collection leaves
                // the existing one in place.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<CptCode>("ralvaTra.Patient.Data.PatManModel.ExamPeriod2CptCode", "CptCode", value);
                }
            }
        }
        /// <summary>
        /// There are no comments for Exclusions in the schema.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("ralvaTra.Patient.Data.PatManModel", "ExamPeriod2Exclusion", "Exclusion")]
        public EntityCollection<Exclusion> Exclusions
        {
            get
            {
                // Same lookup as CptCodes, for the ExamPeriod2Exclusion relationship.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<Exclusion>("ralvaTra.Patient.Data.PatManModel.ExamPeriod2Exclusion", "Exclusion");
            }
            set
            {
                // Only a non-null collection is installed; assigning null keeps the current
                // collection.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<Exclusion>("ralvaTra.Patient.Data.PatManModel.ExamPeriod2Exclusion", "Exclusion", value);
                }
            }
        }
        #endregion
    }
}
