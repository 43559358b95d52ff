/*
 * Entity for one weighted label entry of a trace, keyed by the pair of TraceId and Name. CfgTrace
 * builds it through the constructor that takes a TraceCombination, updates its Name and Weight in
 * place, and reads those two values back when it rebuilds a MontageTrace. The CfgLabel navigation
 * property reaches the related label through the FK_Tracecombination_Label relationship.
 */
#pragma warning disable CS1591

namespace ralvaTra.Signum.Config.Data
{
    using System;
    using System.ComponentModel;
    using System.Data.Objects.DataClasses;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;
    using ralvaTra.Signum.Data;
    
    
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    [EdmEntityTypeAttribute(NamespaceName="ConfigModel", Name="CfgTraceCombination")]
    public partial class CfgTraceCombination : EntityObject, ICfgBase
    {
        /// <summary>
        /// Create a new CfgTraceCombination object.
        /// </summary>
        /// <param name="traceId">Initial value of the TraceId property.</param>
        /// <param name="name">Initial value of the Name property.</param>
        /// <param name="weight">Initial value of the Weight property.</param>
        public static CfgTraceCombination CreateCfgTraceCombination(global::System.Guid traceId, global::System.String name, global::System.Double weight)
        {
            // Sets the three non-nullable scalar values. No label entity is linked.
            CfgTraceCombination cfgTraceCombination = new CfgTraceCombination();
            cfgTraceCombination.TraceId = traceId;
            cfgTraceCombination.Name = name;
            cfgTraceCombination.Weight = weight;
            return cfgTraceCombination;
        }

        /// <summary>
        /// Parameterless constructor, needed by the entity framework to materialize rows and used
        /// by the factory above.
        /// </summary>
        public CfgTraceCombination() { }

        /// <summary>
        /// The combination's LabelName becomes the Name key part and its weight is copied. traceId
        /// ties it to the owning trace, since CfgTrace passes its own id.
        /// </summary>
        public CfgTraceCombination(TraceCombination info, Guid traceId)
        {
            TraceId = traceId;
            Name = info.LabelName;
            Weight = info.Weight;
        }

        public ISettingsInfo ConvertToInfo()
        {
            throw new NotImplementedException();
        }

        public void DeleteSubItems(ref ConfigEntities context)
        {
            throw new NotImplementedException();
        }
        #region Primitive Properties
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid TraceId
        {
            get
            {
                return _TraceId;
            }
            set
            {
                // Part of the composite key, so notifications are raised only when the value
                // really changes.
                if (_TraceId != value)
                {
                    this.ReportPropertyChanging("TraceId");
                    _TraceId = StructuralObject.SetValidValue(value, "TraceId");
                    this.ReportPropertyChanged("TraceId");
                }
            }
        }
        private global::System.Guid _TraceId;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String Name
        {
            get
            {
                return _Name;
            }
            set
            {
                // The != test is ordinal and case-sensitive, so CfgTrace.Update renaming "cz" to
                // "Cz" still raises notifications. A null name is rejected by SetValidValue
                // because nullability is false.
                if (_Name != value)
                {
                    this.ReportPropertyChanging("Name");
                    _Name = StructuralObject.SetValidValue(value, false, "Name");
                    this.ReportPropertyChanged("Name");
                }
            }
        }
        private global::System.String _Name;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Double Weight
        {
            get
            {
                return _Weight;
            }
            set
            {
                // Reported on every assignment, including a repeat of the same weight.
                this.ReportPropertyChanging("Weight");
                _Weight = StructuralObject.SetValidValue(value, "Weight");
                this.ReportPropertyChanged("Weight");
            }
        }
        private global::System.Double _Weight;

        #endregion

        #region Navigation Properties

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("ConfigModel", "FK_Tracecombination_Label", "CfgLabel")]
        public CfgLabel CfgLabel
        {
            get
            {
                // Returns the label related through FK_Tracecombination_Label, or null when none
                // is related.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<CfgLabel>("ConfigModel.FK_Tracecombination_Label", "CfgLabel").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<CfgLabel>("ConfigModel.FK_Tracecombination_Label", "CfgLabel").Value = value;
            }
        }

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<CfgLabel> CfgLabelReference
        {
            get
            {
                // Exposes the reference object itself so that callers can load the related label
                // explicitly.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<CfgLabel>("ConfigModel.FK_Tracecombination_Label", "CfgLabel");
            }
            set
            {
                // Assigning null is ignored and leaves the existing reference in place.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<CfgLabel>("ConfigModel.FK_Tracecombination_Label", "CfgLabel", value);
                }
            }
        }

        #endregion

    }
}
