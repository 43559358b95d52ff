/*
 * Stores one weighted label entry of a trace as an entity keyed by TraceId and Name together. The
 * constructor maps a TraceCombination by using its LabelName as Name. CfgTrace.Update finds
 * entries by those two key values and refreshes Weight, and CfgTrace.ConvertToInfo rebuilds
 * TraceCombination objects from Name and Weight. An optional CfgLabel reference is available
 * through the FK_Tracecombination_Label relationship.
 */
using System;
using System.ComponentModel;
using System.Data.Objects;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using ralvaTra.Signum.Data;

namespace ralvaTra.Signum.Config.Data
{
    /// <summary>
    /// Ein Modell das die Einstellungen für die einzelnen Traces speichert
    /// </summary>
    [EdmEntityTypeAttribute(NamespaceName="ConfigModel", Name="CfgTraceCombination")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public class CfgTraceCombination : EntityObject, ICfgBase
    {
        #region Felder

        /// <summary>
        /// Backing fields; TraceId and Name together form the key, and Weight is the only non-key
        /// value.
        /// </summary>
        private global::System.Guid _TraceId;
        private global::System.String _Name;
        private global::System.Double _Weight;

        #endregion

        #region Factory-Methode
    
        /// <summary>
        /// Erstellt ein neues CfgTraceCombination-Objekt.
        /// </summary>
        /// <param name="traceId">Id der Spur zu der diese Kombination gehört.</param>
        /// <param name="name">Kurzbeschriftung.</param>
        /// <param name="weight">Gewichtung der Beschriftung.</param>
        public static CfgTraceCombination CreateCfgTraceCombination(global::System.Guid traceId, global::System.String name, global::System.Double weight)
        {
            // Sets the two key parts and the weight; no CfgLabel link is made.
            CfgTraceCombination cfgTraceCombination = new CfgTraceCombination();
            cfgTraceCombination.TraceId = traceId;
            cfgTraceCombination.Name = name;
            cfgTraceCombination.Weight = weight;
            return cfgTraceCombination;
        }

        #endregion

        #region Konstruktoren

        /// <summary>
        /// Standard-Konstruktor
        /// </summary>
        public CfgTraceCombination()
        {

        }
        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="info">TraceCombination das auf das Konfigurations-Objekt gemappt werden soll.</param>
        /// <param name="traceId">Id der Spur zu der diese Kombination gehört.</param>
        public CfgTraceCombination(TraceCombination info, Guid traceId)
        {
            // The owning trace id comes from the caller, because a TraceCombination carries only a
            // label name and a weight.
            TraceId = traceId;
            Name = info.LabelName;
            Weight = info.Weight;
        }

        #endregion

        #region Primitive Eigenschaften

        /// <summary>
        /// First part of the composite key; the equality check suppresses notification when the
        /// same id is assigned again.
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
                if (_TraceId != value)
                {
                    ReportPropertyChanging("TraceId");
                    _TraceId = StructuralObject.SetValidValue(value, "TraceId");
                    ReportPropertyChanged("TraceId");
                }
            }
        }

        /// <summary>
        /// Second key part; CfgTrace.Update depends on it to match stored entries against the
        /// trace's label names.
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
                // Being part of the key, the name only triggers change notification when it
                // actually differs, so Update can assign the same name without effect.
                if (_Name != value)
                {
                    ReportPropertyChanging("Name");
                    // The false argument marks the value as non-nullable, so a null name is
                    // rejected.
                    _Name = StructuralObject.SetValidValue(value, false, "Name");
                    ReportPropertyChanged("Name");
                }
            }
        }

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
                // Weight is reported on every assignment, whether or not the value changed.
                ReportPropertyChanging("Weight");
                _Weight = StructuralObject.SetValidValue(value, "Weight");
                ReportPropertyChanged("Weight");
            }
        }

        #endregion

        #region Navigationseigenschaften

        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("ConfigModel", "FK_Tracecombination_Label", "CfgLabel")]
        public CfgLabel CfgLabel
        {
            get
            {
                // Returns the label linked through FK_Tracecombination_Label, or null when none is
                // linked.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<CfgLabel>("ConfigModel.FK_Tracecombination_Label", "CfgLabel").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<CfgLabel>("ConfigModel.FK_Tracecombination_Label", "CfgLabel").Value = value;
            }
        }

        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<CfgLabel> CfgLabelReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<CfgLabel>("ConfigModel.FK_Tracecombination_Label", "CfgLabel");
            }
            set
            {
                // A null assignment is ignored; only a non-null reference is installed.
                if (value != null)
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<CfgLabel>("ConfigModel.FK_Tracecombination_Label", "CfgLabel", value);
                }
            }
        }

        #endregion
    }
}
