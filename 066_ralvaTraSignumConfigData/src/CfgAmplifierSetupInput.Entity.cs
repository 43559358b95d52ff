/*
 * Maps one input channel of an amplifier setup, keyed by both the input id and the setup id. It
 * moves data between a ChannelDescription and the row. CopyFrom, used by the converting
 * constructor and by Update, writes a description into the row. GetChannelDescription and
 * ConvertToInfo read it back, joining the linked CfgAmplifierInput (number, hardware channel,
 * input type) and CfgLabel. The nullable SamplingRate column holds a per-channel override. Null
 * means the channel follows the setup's common rate, which readers receive as an argument and from
 * which they derive UseCommonSamplingRate.
 */
#pragma warning disable 1591

namespace ralvaTra.Signum.Config.Data
{
    using System;
    using System.CodeDom.Compiler;    
    using System.ComponentModel;
    using System.Data.Objects.DataClasses;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;
    using ralvaTra.Signum.Data;
    
    [DataContract(IsReference=true)]
    [Serializable()]
    [EdmEntityTypeAttribute(NamespaceName="ConfigModel", Name="CfgAmplifierSetupInput")]
    public partial class CfgAmplifierSetupInput : EntityObject
    {
        #region Factory Method
        /// <summary>
        /// Empty constructor for Entity Framework materialization and the static factory; both keys
        /// stay Guid.Empty until set.
        /// </summary>
        public CfgAmplifierSetupInput()
        {
        }

        /// <summary>
        /// Used by CfgAmplifierSetup.Update for channels not yet stored. It sets only the setup id
        /// and the copied scalars. The parent link comes from the caller adding the row to the
        /// setup's CfgAmplifierSetupInputs collection.
        /// </summary>
        public CfgAmplifierSetupInput(Guid amplifierSetupId, ChannelDescription input)
        {
            AmplifierSetupId = amplifierSetupId;
            CopyFrom(input);
        }

        /// <summary>
        /// Writes the key AmplifierInputId along with the data. On an existing row, Update's caller
        /// matched the row by that same id, so the key setter's guard makes the write a no-op. A
        /// null LabelName or InputReference makes the matching setter throw partway through the
        /// copy.
        /// </summary>
        internal void CopyFrom(ChannelDescription input)
        {
            AmplifierInputId = input.AmplifierInputId;
            InputReference = input.InputReference;
            LabelName = input.LabelName;
            // Example: UseCommonSamplingRate false with a rate of 500 stores 500.
            // UseCommonSamplingRate true stores null whatever input.SamplingRate holds, so the
            // description's own rate is dropped.
            if (!input.UseCommonSamplingRate)
                SamplingRate = (int)input.SamplingRate;
            else
                SamplingRate = null;
            // Written last; a throw in an earlier setter leaves On unchanged.
            On = input.On;
        }

        /// <summary>
        /// Example: with SamplingRate null and a common rate of 1000, the input type gets 1000 and
        /// UseCommonSamplingRate is true. With SamplingRate 250, the input type gets 250 and the
        /// flag is false. CfgAmplifierInput and its CfgAmplifierInputType must be loaded, or the
        /// property reads throw NullReferenceException.
        /// </summary>
        public AmplifierInput ConvertToInfo(SamplingRate commonSamplingRate)
        {
            return new AmplifierInput
                {
                    AmplifierInputId = AmplifierInputId,
                    AmplifierInputIndex = CfgAmplifierInput.AmplifierInputNumber,
                    HardwareChannel = CfgAmplifierInput.HardwareChannel,
                    InputReference = InputReference,
                    LabelName = LabelName,
                    UseCommonSamplingRate = SamplingRate == null,
                    Type = CfgAmplifierInput.CfgAmplifierInputType.ConvertToInfo(SamplingRate.HasValue ? new SamplingRate(SamplingRate.Value) : commonSamplingRate)
                };
        }

        /// <summary>
        /// Builds the channel that CfgAmplifierSetup.ConvertToInfo places in its list, with the
        /// setup's common rate as argument. Bipolar, physical dimension and resolution are copied
        /// flat from the input type, and the override-or-common rate rule matches ConvertToInfo.
        /// CfgAmplifierInput, its input type and CfgLabel must all be loaded.
        /// </summary>
        public ChannelDescription GetChannelDescription(SamplingRate commonSamplingRate)
        {
            return new ChannelDescription
            {
                AmplifierInputId = AmplifierInputId,
                ChannelIndex = (short)CfgAmplifierInput.AmplifierInputNumber,
                HardwareChannel = CfgAmplifierInput.HardwareChannel,
                InputReference = InputReference,
                LabelName = LabelName,
                UseCommonSamplingRate = SamplingRate == null,
                Bipolar = CfgAmplifierInput.CfgAmplifierInputType.Bipolar,
                PhysicalDimension = CfgAmplifierInput.CfgAmplifierInputType.PhysicalDimension,
                Resolution = CfgAmplifierInput.CfgAmplifierInputType.Resolution,
                SamplingRate = SamplingRate.HasValue ? new SamplingRate(SamplingRate.Value) : commonSamplingRate,
                On = On,
                SeriesDescriptionId = CfgLabel.SeriesDescriptionId
            };
        }

        /// <summary>
        /// Same as CopyFrom. CfgAmplifierSetup.Update calls it only on a row it found by the
        /// incoming AmplifierInputId, so the id write inside is a no-op.
        /// </summary>
        internal void Update(ChannelDescription input)
        {
            CopyFrom(input);
        }

        /// <summary>
        /// Create a new CfgAmplifierSetupInput object.
        /// </summary>
        /// <param name="amplifierInputId">Initial value of the AmplifierInputId property.</param>
        /// <param name="amplifierSetupId">Initial value of the AmplifierSetupId property.</param>
        /// <param name="labelName">Initial value of the LabelName property.</param>
        /// <param name="inputReference">Initial value of the InputReference property.</param>
        /// <param name="on">Initial value of the On property.</param>
        public static CfgAmplifierSetupInput CreateCfgAmplifierSetupInput(global::System.Guid amplifierInputId, global::System.Guid amplifierSetupId, global::System.String labelName, global::System.String inputReference, global::System.Boolean on)
        {
            // Sets only the scalars: SamplingRate stays null, so the row follows the common rate
            // until an override is written.
            return new CfgAmplifierSetupInput
            {
                AmplifierInputId = amplifierInputId,
                AmplifierSetupId = amplifierSetupId,
                LabelName = labelName,
                InputReference = inputReference,
                On = on,
            };
        }

        #endregion
        #region Primitive Properties

        /// <summary>
        /// One half of the composite key; together with AmplifierSetupId it identifies this row, so
        /// one input id appears at most once per setup.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid AmplifierInputId
        {
            get
            {
                return _AmplifierInputId;
            }
            set
            {
                // Skips notifications when CopyFrom writes back the id the row already has.
                if (_AmplifierInputId != value)
                {
                    OnAmplifierInputIdChanging(value);
                    ReportPropertyChanging("AmplifierInputId");
                    _AmplifierInputId = StructuralObject.SetValidValue(value, "AmplifierInputId");
                    ReportPropertyChanged("AmplifierInputId");
                    OnAmplifierInputIdChanged();
                }
            }
        }
        private global::System.Guid _AmplifierInputId;
        partial void OnAmplifierInputIdChanging(global::System.Guid value);
        partial void OnAmplifierInputIdChanged();
    
        /// <summary>
        /// Other half of the composite key, set by the converting constructor from the parent
        /// setup.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid AmplifierSetupId
        {
            get
            {
                return _AmplifierSetupId;
            }
            set
            {
                if (_AmplifierSetupId != value)
                {
                    OnAmplifierSetupIdChanging(value);
                    ReportPropertyChanging("AmplifierSetupId");
                    _AmplifierSetupId = StructuralObject.SetValidValue(value, "AmplifierSetupId");
                    ReportPropertyChanged("AmplifierSetupId");
                    OnAmplifierSetupIdChanged();
                }
            }
        }
        private global::System.Guid _AmplifierSetupId;
        partial void OnAmplifierSetupIdChanging(global::System.Guid value);
        partial void OnAmplifierSetupIdChanged();
    
        /// <summary>
        /// Non-nullable: SetValidValue throws for null, so a ChannelDescription without a label
        /// cannot be copied in.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String LabelName
        {
            get
            {
                return _LabelName;
            }
            set
            {
                OnLabelNameChanging(value);
                ReportPropertyChanging("LabelName");
                _LabelName = StructuralObject.SetValidValue(value, false, "LabelName");
                ReportPropertyChanged("LabelName");
                OnLabelNameChanged();
            }
        }
        private global::System.String _LabelName;
        partial void OnLabelNameChanging(global::System.String value);
        partial void OnLabelNameChanged();
    
        /// <summary>
        /// Non-nullable in the same way; CopyFrom writes this just before LabelName.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String InputReference
        {
            get
            {
                return _InputReference;
            }
            set
            {
                OnInputReferenceChanging(value);
                ReportPropertyChanging("InputReference");
                _InputReference = StructuralObject.SetValidValue(value, false, "InputReference");
                ReportPropertyChanged("InputReference");
                OnInputReferenceChanged();
            }
        }
        private global::System.String _InputReference;
        partial void OnInputReferenceChanging(global::System.String value);
        partial void OnInputReferenceChanged();
    
        /// <summary>
        /// Null here means "use the setup's common rate"; a value is an override. Both readers
        /// treat HasValue as the switch, and CopyFrom writes null when the description asks for the
        /// common rate.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.Nullable<global::System.Int32> SamplingRate
        {
            get
            {
                return _SamplingRate;
            }
            set
            {
                OnSamplingRateChanging(value);
                ReportPropertyChanging("SamplingRate");
                // Nullable<int> has no isNullable argument; SetValidValue accepts null for it and
                // returns the value unchanged.
                _SamplingRate = StructuralObject.SetValidValue(value, "SamplingRate");
                ReportPropertyChanged("SamplingRate");
                OnSamplingRateChanged();
            }
        }
        private global::System.Nullable<global::System.Int32> _SamplingRate;
        partial void OnSamplingRateChanging(global::System.Nullable<global::System.Int32> value);
        partial void OnSamplingRateChanged();
    
        /// <summary>
        /// Per-channel on/off flag, copied both ways by CopyFrom and GetChannelDescription.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Boolean On
        {
            get
            {
                return _On;
            }
            set
            {
                OnOnChanging(value);
                ReportPropertyChanging("On");
                _On = StructuralObject.SetValidValue(value, "On");
                ReportPropertyChanged("On");
                OnOnChanged();
            }
        }
        private global::System.Boolean _On;
        partial void OnOnChanging(global::System.Boolean value);
        partial void OnOnChanged();

        #endregion

        #region Navigation Properties
    
        /// <summary>
        /// Hardware input this row configures; it supplies the input number used for channel order,
        /// the hardware channel and the input type.
        /// </summary>
        [EdmRelationshipNavigationPropertyAttribute("ConfigModel", "FK_CfgAmplifierConfigInput_CfgAmplifierInput", "CfgAmplifierInput")]
        [DataMemberAttribute()]
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]        
        public CfgAmplifierInput CfgAmplifierInput
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<CfgAmplifierInput>("ConfigModel.FK_CfgAmplifierConfigInput_CfgAmplifierInput", "CfgAmplifierInput").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<CfgAmplifierInput>("ConfigModel.FK_CfgAmplifierConfigInput_CfgAmplifierInput", "CfgAmplifierInput").Value = value;
            }
        }
        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<CfgAmplifierInput> CfgAmplifierInputReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<CfgAmplifierInput>("ConfigModel.FK_CfgAmplifierConfigInput_CfgAmplifierInput", "CfgAmplifierInput");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<CfgAmplifierInput>("ConfigModel.FK_CfgAmplifierConfigInput_CfgAmplifierInput", "CfgAmplifierInput", value);
                }
            }
        }
    
        /// <summary>
        /// Parent setup; this association is the same one behind
        /// CfgAmplifierSetup.CfgAmplifierSetupInputs.
        /// </summary>
        [EdmRelationshipNavigationPropertyAttribute("ConfigModel", "FK_CfgAmplifierInput_CfgAmplifierConfig", "CfgAmplifierSetup")]
        [DataMemberAttribute()]
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]        
        public CfgAmplifierSetup CfgAmplifierSetup
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<CfgAmplifierSetup>("ConfigModel.FK_CfgAmplifierInput_CfgAmplifierConfig", "CfgAmplifierSetup").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<CfgAmplifierSetup>("ConfigModel.FK_CfgAmplifierInput_CfgAmplifierConfig", "CfgAmplifierSetup").Value = value;
            }
        }
        /// <summary>
        /// Assigning null is ignored; only a non-null reference is attached.
        /// </summary>
        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<CfgAmplifierSetup> CfgAmplifierSetupReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<CfgAmplifierSetup>("ConfigModel.FK_CfgAmplifierInput_CfgAmplifierConfig", "CfgAmplifierSetup");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<CfgAmplifierSetup>("ConfigModel.FK_CfgAmplifierInput_CfgAmplifierConfig", "CfgAmplifierSetup", value);
                }
            }
        }
    
        /// <summary>
        /// Label whose SeriesDescriptionId GetChannelDescription copies; if it is not loaded, that
        /// read throws NullReferenceException.
        /// </summary>
        [EdmRelationshipNavigationPropertyAttribute("ConfigModel", "FK_CfgAmplifierInput_CfgLabel", "CfgLabel")]
        [DataMemberAttribute()]
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]        
        public CfgLabel CfgLabel
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<CfgLabel>("ConfigModel.FK_CfgAmplifierInput_CfgLabel", "CfgLabel").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<CfgLabel>("ConfigModel.FK_CfgAmplifierInput_CfgLabel", "CfgLabel").Value = value;
            }
        }
        /// <summary>
        /// Null assignments are ignored here, as with the other reference properties.
        /// </summary>
        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<CfgLabel> CfgLabelReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<CfgLabel>("ConfigModel.FK_CfgAmplifierInput_CfgLabel", "CfgLabel");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<CfgLabel>("ConfigModel.FK_CfgAmplifierInput_CfgLabel", "CfgLabel", value);
                }
            }
        }

        #endregion
    }
}
#pragma warning restore 1591
