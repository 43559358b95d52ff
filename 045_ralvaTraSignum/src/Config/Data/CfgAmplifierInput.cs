/*
 * Stores one amplifier input as an Entity Framework entity that is linked to its parent amplifier
 * and to an input-type row. It maps the row to and from the AmplifierInput settings object.
 * CfgAmplifier.Update creates rows through the two-argument constructor or refreshes them through
 * Update, and both paths run CopyFrom. ConvertToInfo goes the other way: it receives the
 * amplifier's sampling rate and passes it on to the input type. Each foreign key is held both as a
 * scalar id (AmplifierId, AmplifierInputTypeId) and as a navigation reference resolved through the
 * relationship manager.
 */
namespace ralvaTra.Signum.Config.Data
{
    using System;
    using System.ComponentModel;
    using System.Data.Objects.DataClasses;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;
    using ralvaTra.Signum.Data;

    [Serializable()]
    [DataContract(IsReference=true)]
    [EdmEntityType(NamespaceName="ConfigModel", Name="CfgAmplifierInput")]
    public class CfgAmplifierInput : EntityObject
    {
        // ReSharper disable once UnusedMember.Global
        public CfgAmplifierInput()
        {
        }

        // ReSharper disable once UnusedMember.Global
        public CfgAmplifierInput(Guid amplifierId, AmplifierInput input)
        {
            // CopyFrom does not touch AmplifierId, so the parent id is assigned here; later calls
            // to Update leave it unchanged.
            AmplifierId = amplifierId;
            CopyFrom(input);
        }


        /// <summary>
        /// Refreshes an existing row by running CopyFrom alone, so the parent id and LastUpdated
        /// keep their stored values.
        /// </summary>
        internal void Update(AmplifierInput input)
        {
            CopyFrom(input);
        }

        /// <summary>
        /// Copies the scalar fields from a settings input. Only the type's id is taken from
        /// input.Type, so Type must be non-null, and no type entity is attached here.
        /// AmplifierInputIndex is stored as AmplifierInputNumber. The id goes through the guarded
        /// key setter, so an unchanged id raises no notification, as when CfgAmplifier.Update
        /// refreshes an input it matched by that id.
        /// </summary>
        internal void CopyFrom(AmplifierInput input)
        {
            AmplifierInputId = input.AmplifierInputId;
            HardwareChannel = input.HardwareChannel;
            AmplifierInputTypeId = input.Type.AmplifierInputTypeId;
            AmplifierInputNumber = input.AmplifierInputIndex;
            AmplifierInputOrder = input.AmplifierInputOrder;
            AmplifierInputName = input.AmplifierInputName;
        }

        /// <summary>
        /// Builds a settings input from this row with two fallbacks: a null name becomes the input
        /// number as text, and a null order becomes the input number. For example, number 3 with no
        /// name or order yields name "3" and order 3. The type is converted from the
        /// CfgAmplifierInputType navigation, which must be populated here, and it receives the rate
        /// passed in by the amplifier.
        /// </summary>
        public AmplifierInput ConvertToInfo(SamplingRate maxSamplingRate)
        {
            var input = new AmplifierInput
            {
                AmplifierInputId = AmplifierInputId,
                AmplifierInputIndex = AmplifierInputNumber,
                AmplifierInputName = AmplifierInputName ?? AmplifierInputNumber.ToString(),
                AmplifierInputOrder = AmplifierInputOrder.GetValueOrDefault(AmplifierInputNumber),
                HardwareChannel = HardwareChannel,
                Type = CfgAmplifierInputType.ConvertToInfo(maxSamplingRate)
            };
            return input;
        }

        // ReSharper disable once UnusedMember.Global
        public static CfgAmplifierInput CreateCfgAmplifierInput(global::System.Guid amplifierInputId, global::System.Int32 hardwareChannel, global::System.Guid amplifierInputTypeId, global::System.Guid amplifierId, global::System.Int32 amplifierInputNumber)
        {
            // Sets each non-nullable scalar; the order, name, LastUpdated and both navigation
            // references stay unset.
            var cfgAmplifierInput = new CfgAmplifierInput
            {
                AmplifierInputId = amplifierInputId,
                HardwareChannel = hardwareChannel,
                AmplifierInputTypeId = amplifierInputTypeId,
                AmplifierId = amplifierId,
                AmplifierInputNumber = amplifierInputNumber
            };
            return cfgAmplifierInput;
        }

        /// <summary>
        /// Entity key. The equality check skips change notifications when the same id is assigned
        /// again, which is what happens when Update runs on a row matched by that id.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty=true, IsNullable=false)]
        [DataMember()]
        public System.Guid AmplifierInputId
        {
            get
            {
                return _AmplifierInputId;
            }
            set
            {
                if (_AmplifierInputId != value)
                {
                    this.ReportPropertyChanging("AmplifierInputId");
                    _AmplifierInputId = StructuralObject.SetValidValue(value, "AmplifierInputId");
                    this.ReportPropertyChanged("AmplifierInputId");
                }
            }
        }
        private System.Guid _AmplifierInputId;

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember()]
        public int HardwareChannel
        {
            get
            {
                return _HardwareChannel;
            }
            set
            {
                this.ReportPropertyChanging("HardwareChannel");
                _HardwareChannel = StructuralObject.SetValidValue(value, "HardwareChannel");
                this.ReportPropertyChanged("HardwareChannel");
            }
        }
        private int _HardwareChannel;
    
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public System.Guid AmplifierInputTypeId
        {
            get
            {
                return _AmplifierInputTypeId;
            }
            set
            {
                this.ReportPropertyChanging("AmplifierInputTypeId");
                _AmplifierInputTypeId = StructuralObject.SetValidValue(value, "AmplifierInputTypeId");
                this.ReportPropertyChanged("AmplifierInputTypeId");
            }
        }
        private System.Guid _AmplifierInputTypeId;
    
        /// <summary>
        /// Scalar foreign key to the parent amplifier, the same link that CfgAmplifier and
        /// CfgAmplifierReference expose as navigation.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public System.Guid AmplifierId
        {
            get
            {
                return _AmplifierId;
            }
            set
            {
                this.ReportPropertyChanging("AmplifierId");
                _AmplifierId = StructuralObject.SetValidValue(value, "AmplifierId");
                this.ReportPropertyChanged("AmplifierId");
            }
        }
        private System.Guid _AmplifierId;
    
        /// <summary>
        /// The input's index on the amplifier; ConvertToInfo also uses it as the fallback for a
        /// missing order and a missing name.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public int AmplifierInputNumber
        {
            get
            {
                return _AmplifierInputNumber;
            }
            set
            {
                this.ReportPropertyChanging("AmplifierInputNumber");
                _AmplifierInputNumber = StructuralObject.SetValidValue(value, "AmplifierInputNumber");
                this.ReportPropertyChanged("AmplifierInputNumber");
            }
        }
        private int _AmplifierInputNumber;
    
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public Nullable<int> AmplifierInputOrder
        {
            get
            {
                return _AmplifierInputOrder;
            }
            set
            {
                this.ReportPropertyChanging("AmplifierInputOrder");
                _AmplifierInputOrder = StructuralObject.SetValidValue(value, "AmplifierInputOrder");
                this.ReportPropertyChanged("AmplifierInputOrder");
            }
        }
        private Nullable<int> _AmplifierInputOrder;
    
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public string AmplifierInputName
        {
            get
            {
                return _AmplifierInputName;
            }
            set
            {
                this.ReportPropertyChanging("AmplifierInputName");
                _AmplifierInputName = StructuralObject.SetValidValue(value, true, "AmplifierInputName");
                this.ReportPropertyChanged("AmplifierInputName");
            }
        }
        private string _AmplifierInputName;

        /// <summary>
        /// Neither CopyFrom nor ConvertToInfo touches this field, so it keeps whatever the store
        /// holds.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember()]
        public Nullable<System.DateTime> LastUpdated
        {
            get
            {
                return _LastUpdated;
            }
            set
            {
                this.ReportPropertyChanging("LastUpdated");
                _LastUpdated = StructuralObject.SetValidValue(value, "LastUpdated");
                this.ReportPropertyChanged("LastUpdated");
            }
        }
        private Nullable<System.DateTime> _LastUpdated;

        /// <summary>
        /// Parent amplifier reached through the relationship manager. Reading gives null when the
        /// reference is not loaded, and assigning changes the relationship.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnore()]
        [DataMember()]
        [EdmRelationshipNavigationProperty("ConfigModel", "FK_CfgAmplifierInput_CfgAmplifier", "CfgAmplifier")]
        public CfgAmplifier CfgAmplifier
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<CfgAmplifier>("ConfigModel.FK_CfgAmplifierInput_CfgAmplifier", "CfgAmplifier").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<CfgAmplifier>("ConfigModel.FK_CfgAmplifierInput_CfgAmplifier", "CfgAmplifier").Value = value;
            }
        }

        /// <summary>
        /// Gives access to the reference object itself rather than its value. The setter only
        /// initializes it from a non-null value and ignores null.
        /// </summary>
        [BrowsableAttribute(false)]
        [DataMember()]
        public EntityReference<CfgAmplifier> CfgAmplifierReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<CfgAmplifier>("ConfigModel.FK_CfgAmplifierInput_CfgAmplifier", "CfgAmplifier");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<CfgAmplifier>("ConfigModel.FK_CfgAmplifierInput_CfgAmplifier", "CfgAmplifier", value);
                }
            }
        }
    
        /// <summary>
        /// Input-type row through the FK_CfgAmplifierInput_CfgAmplifierInputType1 relationship.
        /// ConvertToInfo reads it, whereas CopyFrom only sets the scalar AmplifierInputTypeId.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnore()]
        [DataMember()]
        [EdmRelationshipNavigationProperty("ConfigModel", "FK_CfgAmplifierInput_CfgAmplifierInputType1", "CfgAmplifierInputType")]
        public CfgAmplifierInputType CfgAmplifierInputType
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<CfgAmplifierInputType>("ConfigModel.FK_CfgAmplifierInput_CfgAmplifierInputType1", "CfgAmplifierInputType").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<CfgAmplifierInputType>("ConfigModel.FK_CfgAmplifierInput_CfgAmplifierInputType1", "CfgAmplifierInputType").Value = value;
            }
        }

        [BrowsableAttribute(false)]
        [DataMember()]
        public EntityReference<CfgAmplifierInputType> CfgAmplifierInputTypeReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<CfgAmplifierInputType>("ConfigModel.FK_CfgAmplifierInput_CfgAmplifierInputType1", "CfgAmplifierInputType");
            }
            set
            {
                // Same null-ignoring initialization as CfgAmplifierReference.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<CfgAmplifierInputType>("ConfigModel.FK_CfgAmplifierInput_CfgAmplifierInputType1", "CfgAmplifierInputType", value);
                }
            }
        }
    }
}
