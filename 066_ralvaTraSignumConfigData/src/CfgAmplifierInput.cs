/*
 * Maps one amplifier input row onto an Entity Framework entity that points both to its amplifier
 * and to its input type, and converts that row into an AmplifierInput. The amplifier's
 * ConvertToInfo calls this class's ConvertToInfo for each input with a shared sampling rate. That
 * rate is passed on to the input type's own conversion. The optional name and order columns fall
 * back to the input number, so every converted input has both. Scalar setters bracket each store
 * with change reports for the object context, and the two links live in the relationship manager.
 */
namespace ralvaTra.Signum.Config.Data
{
    using System;
    using System.Data.Objects.DataClasses;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;

    /// <summary>
    /// Serialized by reference like the amplifier, so an input and its amplifier can point at each
    /// other when they pass through a data contract serializer. Unlike the amplifier, it implements
    /// no settings interface; its conversion takes a sampling rate argument instead.
    /// </summary>
    [Serializable]
    [DataContract(IsReference=true)]
    [EdmEntityType(NamespaceName="ConfigModel", Name="CfgAmplifierInput")]
    public class CfgAmplifierInput : EntityObject
    {
        private Guid _AmplifierInputId;
        private int _HardwareChannel;
        private Guid _AmplifierInputTypeId;
        private Guid _AmplifierId;
        private int _AmplifierInputNumber;
        private Nullable<int> _AmplifierInputOrder;
        private string _AmplifierInputName;

        /// <summary>
        /// CfgAmplifierInputType must be loaded or loadable, or the Type assignment throws on null.
        /// The sampling rate passed in is used only for the input type's conversion, and this
        /// method reads nothing else from it.
        /// </summary>
        public ralvaTra.Signum.Data.AmplifierInput ConvertToInfo(ralvaTra.Signum.Data.SamplingRate maxSamplingRate)
        {
            // Example: input number 3 with a null name and a null order yields name "3" and order
            // 3; a stored name or order is used as is. AmplifierInputIndex always takes the raw
            // number, whatever the order column holds.
            return new ralvaTra.Signum.Data.AmplifierInput
                       {
                           AmplifierInputId = this.AmplifierInputId,
                           AmplifierInputIndex = this.AmplifierInputNumber,
                           HardwareChannel = this.HardwareChannel,
                           Type = this.CfgAmplifierInputType.ConvertToInfo(maxSamplingRate),
                           AmplifierInputName = this.AmplifierInputName ?? this.AmplifierInputNumber.ToString(),
                           AmplifierInputOrder = this.AmplifierInputOrder ?? this.AmplifierInputNumber,
                       };
        }

        /// <summary>
        /// Sets only the non-nullable columns, so name and order stay null and ConvertToInfo falls
        /// back to the number. Both navigation links are left unset, even though the type id and
        /// the amplifier id are given.
        /// </summary>
        public static CfgAmplifierInput CreateCfgAmplifierInput(Guid amplifierInputId, int hardwareChannel,
                                                                Guid amplifierInputTypeId, Guid amplifierId,
                                                                int amplifierInputNumber)
        {
            return new CfgAmplifierInput
                       {
                           AmplifierInputId = amplifierInputId,
                           HardwareChannel = hardwareChannel,
                           AmplifierInputTypeId = amplifierInputTypeId,
                           AmplifierId = amplifierId,
                           AmplifierInputNumber = amplifierInputNumber,
                       };
        }

        [EdmScalarProperty(EntityKeyProperty=true, IsNullable=false)]
		[DataMember()]
        public Guid AmplifierInputId
        {
            get
            {
                return this._AmplifierInputId;
            }
            set
            {
                // Assigning the current key again raises no change reports; other values go
                // through the changing and changed pair.
                if (this._AmplifierInputId != value)
                {
                    this.ReportPropertyChanging("AmplifierInputId");
                    this._AmplifierInputId = StructuralObject.SetValidValue(value, "AmplifierInputId");
                    this.ReportPropertyChanged("AmplifierInputId");
                }
            }
        }

        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
		[DataMember()]
        public int HardwareChannel
        {
            get
            {
                return this._HardwareChannel;
            }
            set
            {
                this.ReportPropertyChanging("HardwareChannel");
                // Copied unchanged into the converted input; no range is checked here.
                this._HardwareChannel = StructuralObject.SetValidValue(value, "HardwareChannel");
                this.ReportPropertyChanged("HardwareChannel");
            }
        }

        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
		[DataMember()]
        public Guid AmplifierInputTypeId
        {
            get
            {
                return this._AmplifierInputTypeId;
            }
            set
            {
                // Holds the type id as a scalar. ConvertToInfo does not read it and reads the
                // CfgAmplifierInputType navigation instead.
                this.ReportPropertyChanging("AmplifierInputTypeId");
                this._AmplifierInputTypeId = StructuralObject.SetValidValue(value, "AmplifierInputTypeId");
                this.ReportPropertyChanged("AmplifierInputTypeId");
            }
        }

        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
		[DataMember()]
        public Guid AmplifierId
        {
            get
            {
                return this._AmplifierId;
            }
            set
            {
                this.ReportPropertyChanging("AmplifierId");
                this._AmplifierId = StructuralObject.SetValidValue(value, "AmplifierId");
                this.ReportPropertyChanged("AmplifierId");
            }
        }

        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
		[DataMember()]
        public int AmplifierInputNumber
        {
            get
            {
                return this._AmplifierInputNumber;
            }
            set
            {
                this.ReportPropertyChanging("AmplifierInputNumber");
                // Also serves as the default name, as its decimal text, and as the default order
                // when those columns are null.
                this._AmplifierInputNumber = StructuralObject.SetValidValue(value, "AmplifierInputNumber");
                this.ReportPropertyChanged("AmplifierInputNumber");
            }
        }

        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=true)]
		[DataMember()]
        public Nullable<int> AmplifierInputOrder
        {
            get
            {
                return this._AmplifierInputOrder;
            }
            set
            {
                // Null means no explicit order, and ConvertToInfo then uses AmplifierInputNumber.
                this.ReportPropertyChanging("AmplifierInputOrder");
                this._AmplifierInputOrder = StructuralObject.SetValidValue(value, "AmplifierInputOrder");
                this.ReportPropertyChanged("AmplifierInputOrder");
            }
        }

        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=true)]
		[DataMember()]
        public string AmplifierInputName
        {
            get
            {
                return this._AmplifierInputName;
            }
            set
            {
                this.ReportPropertyChanging("AmplifierInputName");
                // The true argument allows null, which ConvertToInfo replaces with the number's
                // text.
                this._AmplifierInputName = StructuralObject.SetValidValue(value, true, "AmplifierInputName");
                this.ReportPropertyChanged("AmplifierInputName");
            }
        }

        [XmlIgnore()]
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

        [DataMember()]
        [System.ComponentModel.Browsable(false)]
        public EntityReference<CfgAmplifier> CfgAmplifierReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<CfgAmplifier>("ConfigModel.FK_CfgAmplifierInput_CfgAmplifier", "CfgAmplifier");
            }
            set
            {
                // A null assignment is ignored, and the current reference stays in place.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<CfgAmplifier>("ConfigModel.FK_CfgAmplifierInput_CfgAmplifier", "CfgAmplifier", value);
                }
            }
        }

        [XmlIgnore()]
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

        [DataMember()]
        [System.ComponentModel.Browsable(false)]
        public EntityReference<CfgAmplifierInputType> CfgAmplifierInputTypeReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<CfgAmplifierInputType>("ConfigModel.FK_CfgAmplifierInput_CfgAmplifierInputType1", "CfgAmplifierInputType");
            }
            set
            {
                // A null assignment is ignored here as well.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<CfgAmplifierInputType>("ConfigModel.FK_CfgAmplifierInput_CfgAmplifierInputType1", "CfgAmplifierInputType", value);
                }
            }
        }
    }
}
