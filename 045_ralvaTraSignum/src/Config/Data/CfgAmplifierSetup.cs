/*
 * Persists one amplifier setup as an Entity Framework entity and converts it to and from the
 * AmplifierSetup settings object. Update writes an AmplifierSetup into the entity: it checks the
 * recording mode against the linked CfgAmplifier, copies the scalar settings, then matches the
 * child CfgAmplifierSetupInputs to the incoming channels by AmplifierInputId. ConvertToInfo goes
 * the other way, combining the entity's own columns, amplifier-wide fields read through the
 * CfgAmplifier navigation, and one channel description per child input. Each scalar setter calls
 * ReportPropertyChanging before the write and ReportPropertyChanged after it, so the object
 * context's change tracking records the write. Relationships are read and written only through the
 * RelationshipManager, so they resolve only when the related entities are loaded or attached.
 */
using System;
using System.Collections.Generic;
using System.Data.Objects;
using System.Data.Objects.DataClasses;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using ralvaTra.Signum.Data;

namespace ralvaTra.Signum.Config.Data
{
    /// <summary>
    /// Entity keyed by AmplifierSetupId, which UniqueId also exposes. It has a many-to-one link to
    /// CfgAmplifier and one-to-many links to CfgAmplifierSetupInput and CfgPerspective.
    /// </summary>
    [EdmEntityTypeAttribute(NamespaceName="ConfigModel", Name="CfgAmplifierSetup")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public class CfgAmplifierSetup : EntityObject, ICfgBase, ralvaTra.Patient.Data.ISyncable
    {
        /// <summary>
        /// Leaves every column at its default, with no amplifier link and no inputs;
        /// CreateCfgAmplifierSetup builds on it.
        /// </summary>
        public CfgAmplifierSetup()
        {
        }
        
        /// <summary>
        /// The id is set before Update so that new child inputs created in Update get the correct
        /// parent id. Update also reads CfgAmplifier, which is not set on a fresh entity, so the
        /// recording mode check is skipped when that reference is not available.
        /// </summary>
        public CfgAmplifierSetup(AmplifierSetup setup)
        {
            AmplifierSetupId = setup.AmplifierSetupId;
            Update(setup);
        }
        
        /// <summary>
        /// Read-only alias of the key. Any assignment throws NotSupportedException, so the identity
        /// can be changed only through AmplifierSetupId.
        /// </summary>
        public System.Guid UniqueId
        {
            get
            {
                return AmplifierSetupId;
            }
            set
            {
                throw new System.NotSupportedException();
            }
        }
        
        /// <summary>Converts this object to its (read-only) display info.</summary>
        public ISettingsInfo ConvertToInfo()
        {
            // CfgAmplifier must be loaded or attached, because its fields are read here without a
            // null check. Each child's CfgAmplifierInput must be loaded too, since it supplies the
            // sort key. The stored int RecordingMode is cast back to RecordingModes, and the int
            // sampling rate is wrapped in a new SamplingRate. Every channel gets the same
            // AmplifierId, sampling rate and DC filter value. A null DCFilter is passed to the
            // channels as 0 but is returned as null in DCFilterValue. Example: inputs numbered 3,
            // 1, 2 come out as channels 1, 2, 3.
            return new AmplifierSetup
            {
                AmplifierSetupId = AmplifierSetupId,
                AmplifierId = CfgAmplifier.AmplifierId,
                AmplifierNode = CfgAmplifier.AmplifierNode,
                AmplifierAssemblyName = CfgAmplifier.AmplifierAssemblyName,
                AmplifierSetupViewClassName = CfgAmplifier.AmplifierSetupViewClassName,
                ExternalAssembly = CfgAmplifier.ExternalAssembly,
                ExternalConnectionName = CfgAmplifier.ExternalConnectionName,
                ExternalCatchupConnectionName = CfgAmplifier.ExternalCatchupConnectionName,
                DCFilterValue = DCFilter,
                DCFilterType = DCFilterType,
                Gain = Gain,
                GainAfterDCFilter = GainAfterDCFilter,
                CommonSamplingRate = new SamplingRate(CommonSamplingRate),
                Name = Name,
                RecordingMode = (RecordingModes)RecordingMode,
                Channels = new ChannelDescriptions(CfgAmplifierSetupInputs.OrderBy(i => i.CfgAmplifierInput.AmplifierInputNumber).Select(i => i.GetChannelDescription(AmplifierId, new SamplingRate(CommonSamplingRate), (DCFilter.HasValue ? DCFilter.Value : 0)))),
                LastUpdated = LastUpdated,
                TemplateFlags = TemplateFlags,
                ContinuousImpedanceOn = ContinuousImpedanceOn,
                HighImpedanceThreshold = HighImpedanceThreshold,
                ImpedanceThreshold = ImpedanceThreshold
            };
        }

        /// <summary>Updates this object with the state of the given <see cref="AmplifierSetup"/>.</summary>
        public void Update(AmplifierSetup setup)
        {
            // An empty Guid in the incoming setup means the amplifier is not given, so the current
            // AmplifierId is kept. On a fresh entity it then stays Guid.Empty.
            if (setup.AmplifierId != Guid.Empty)
            {
                AmplifierId = setup.AmplifierId;
            }
            // Bitmask check: every bit of the requested mode must be present in the amplifier's
            // SupportedRecordingModes. For example, with supported 0b0101 and requested 0b0100 the
            // AND gives 0b0100, which passes; requested 0b0110 gives 0b0100, which is not 0b0110,
            // so it throws. A request of 0 always passes. The check only runs when CfgAmplifier is
            // loaded or attached.
            if (CfgAmplifier != null && (CfgAmplifier.SupportedRecordingModes & (int)setup.RecordingMode) != (int)setup.RecordingMode)
            {
                // AmplifierId may already have been written by this point, but no other field and
                // no input has changed, so a rejected setup leaves the rest of the entity as it
                // was.
                throw new Exception(string.Format("Invalid recording mode. The supported modes are {0}", (RecordingModes)CfgAmplifier.SupportedRecordingModes));
            }
            // The SamplingRate is converted to double and then truncated toward zero to fit the
            // int column. Example: 512.75 is stored as 512.
            CommonSamplingRate = (int)(double)setup.CommonSamplingRate;
            DCFilter = setup.DCFilterValue;
            DCFilterType = setup.DCFilterType;
            Gain = setup.Gain;
            GainAfterDCFilter = setup.GainAfterDCFilter;
            Name = setup.Name;
            RecordingMode = (int)setup.RecordingMode;
            // TemplateFlags, ConnectionMode and Hidden are never written by Update, so they keep
            // their current values even though ConvertToInfo reports TemplateFlags.
            LastUpdated = setup.LastUpdated;
            ContinuousImpedanceOn = setup.ContinuousImpedanceOn;
            HighImpedanceThreshold = setup.HighImpedanceThreshold;
            ImpedanceThreshold = setup.ImpedanceThreshold;
            // First step of the input reconciliation: drop each child whose AmplifierInputId no
            // longer appears among the incoming channels. ToList takes a snapshot of those ids, so
            // the collection is not changed while the query is still enumerating it. Example:
            // existing inputs A, B, C and incoming channels B, C, D remove A here. Single throws
            // if two children share the same id.
            foreach (Guid inputId in CfgAmplifierSetupInputs.Select(i => i.AmplifierInputId).Except(setup.Channels.Select(i => i.AmplifierInputId)).ToList())
            {
                CfgAmplifierSetupInputs.Remove(CfgAmplifierSetupInputs.Single(i => i.AmplifierInputId == inputId));
            }

            // Second step: each incoming channel either updates the child with the same
            // AmplifierInputId or adds a new one. Continuing the example, B and C are updated in
            // place and D is added. If an id appears twice among the channels, the first
            // occurrence adds a child and the second finds it and updates it.
            foreach (ChannelDescription input in setup.Channels)
            {
                CfgAmplifierSetupInput cfgInput = CfgAmplifierSetupInputs.SingleOrDefault(i => i.AmplifierInputId == input.AmplifierInputId);
                if(cfgInput == null)
                {
                    CfgAmplifierSetupInputs.Add(new CfgAmplifierSetupInput(AmplifierSetupId, input));
                }
                else
                {
                    cfgInput.Update(input);
                }
            }
        }
        
        /// <summary>Creates a new <see cref="CfgAmplifierSetup"/> object.</summary>
        /// <param name="amplifierSetupId">Initial value of the <see cref="AmplifierSetupId"/> property.</param>
        /// <param name="amplifierId">Initial value of the <see cref="AmplifierId"/> property.</param>
        /// <param name="name">Initial value of the <see cref="Name"/> property.</param>
        /// <param name="commonSamplingRate">Initial value of the <see cref="CommonSamplingRate"/> property.</param>
        /// <param name="recordingMode">Initial value of the <see cref="RecordingMode"/> property.</param>
        /// <param name="connectionMode">Initial value of the <see cref="ConnectionMode"/> property.</param>
        /// <param name="hidden">Initial value of the <see cref="Hidden"/> property.</param>
        /// <param name="templateFlags">Initial value of the <see cref="TemplateFlags"/> property.</param>
        /// <param name="continuousImpedanceOn">Initial value of the <see cref="ContinuousImpedanceOn"/> property.</param>
        /// <param name="impedanceThreshold">Initial value of the <see cref="ImpedanceThreshold"/> property.</param>
        public static CfgAmplifierSetup CreateCfgAmplifierSetup(global::System.Guid amplifierSetupId, global::System.Guid amplifierId, global::System.String name, global::System.Int32 commonSamplingRate, global::System.Int32 recordingMode, global::System.Int32 connectionMode, global::System.Boolean hidden, global::System.Int32 templateFlags, global::System.Boolean continuousImpedanceOn, global::System.Int32 impedanceThreshold)
        {
            // Sets only the non-nullable columns. LastUpdated, DCFilter, DCFilterType, Gain,
            // GainAfterDCFilter and HighImpedanceThreshold stay null, and the new object has no
            // amplifier link, inputs or perspectives.
            CfgAmplifierSetup cfgAmplifierSetup = new CfgAmplifierSetup();
            cfgAmplifierSetup.AmplifierSetupId = amplifierSetupId;
            cfgAmplifierSetup.AmplifierId = amplifierId;
            cfgAmplifierSetup.Name = name;
            cfgAmplifierSetup.CommonSamplingRate = commonSamplingRate;
            cfgAmplifierSetup.RecordingMode = recordingMode;
            cfgAmplifierSetup.ConnectionMode = connectionMode;
            cfgAmplifierSetup.Hidden = hidden;
            cfgAmplifierSetup.TemplateFlags = templateFlags;
            cfgAmplifierSetup.ContinuousImpedanceOn = continuousImpedanceOn;
            cfgAmplifierSetup.ImpedanceThreshold = impedanceThreshold;
            return cfgAmplifierSetup;
        }
        #region Primitive Properties
        
        /// <summary>
        /// Entity key. UniqueId returns it, and the constructor passes it to new inputs as their
        /// parent id.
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
                // Unlike the other setters, this one skips the change notifications when the value
                // is the same, so assigning an equal id records no change.
                if (_AmplifierSetupId != value)
                {
                    ReportPropertyChanging("AmplifierSetupId");
                    _AmplifierSetupId = StructuralObject.SetValidValue(value, "AmplifierSetupId");
                    ReportPropertyChanged("AmplifierSetupId");
                }
            }
        }
        private global::System.Guid _AmplifierSetupId;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid AmplifierId
        {
            get
            {
                return _AmplifierId;
            }
            set
            {
                // No equality guard here, so assigning an equal value still raises both
                // notifications.
                ReportPropertyChanging("AmplifierId");
                _AmplifierId = StructuralObject.SetValidValue(value, "AmplifierId");
                ReportPropertyChanged("AmplifierId");
            }
        }
        private global::System.Guid _AmplifierId;
    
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
                ReportPropertyChanging("Name");
                // The false argument declares the column non-nullable, so assigning null throws a
                // ConstraintException instead of storing it.
                _Name = StructuralObject.SetValidValue(value, false, "Name");
                ReportPropertyChanged("Name");
            }
        }
        private global::System.String _Name;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 CommonSamplingRate
        {
            get
            {
                return _CommonSamplingRate;
            }
            set
            {
                ReportPropertyChanging("CommonSamplingRate");
                _CommonSamplingRate = StructuralObject.SetValidValue(value, "CommonSamplingRate");
                ReportPropertyChanged("CommonSamplingRate");
            }
        }
        private global::System.Int32 _CommonSamplingRate;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 RecordingMode
        {
            get
            {
                return _RecordingMode;
            }
            set
            {
                ReportPropertyChanging("RecordingMode");
                _RecordingMode = StructuralObject.SetValidValue(value, "RecordingMode");
                ReportPropertyChanged("RecordingMode");
            }
        }
        private global::System.Int32 _RecordingMode;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 ConnectionMode
        {
            get
            {
                return _ConnectionMode;
            }
            set
            {
                ReportPropertyChanging("ConnectionMode");
                _ConnectionMode = StructuralObject.SetValidValue(value, "ConnectionMode");
                ReportPropertyChanged("ConnectionMode");
            }
        }
        private global::System.Int32 _ConnectionMode;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.Nullable<global::System.DateTime> LastUpdated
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
        private global::System.Nullable<global::System.DateTime> _LastUpdated;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.Nullable<global::System.Double> DCFilter
        {
            get
            {
                return _DCFilter;
            }
            set
            {
                ReportPropertyChanging("DCFilter");
                _DCFilter = StructuralObject.SetValidValue(value, "DCFilter");
                ReportPropertyChanged("DCFilter");
            }
        }
        private global::System.Nullable<global::System.Double> _DCFilter;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Boolean Hidden
        {
            get
            {
                return _Hidden;
            }
            set
            {
                ReportPropertyChanging("Hidden");
                _Hidden = StructuralObject.SetValidValue(value, "Hidden");
                ReportPropertyChanged("Hidden");
            }
        }
        private global::System.Boolean _Hidden;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 TemplateFlags
        {
            get
            {
                return _TemplateFlags;
            }
            set
            {
                ReportPropertyChanging("TemplateFlags");
                _TemplateFlags = StructuralObject.SetValidValue(value, "TemplateFlags");
                ReportPropertyChanged("TemplateFlags");
            }
        }
        private global::System.Int32 _TemplateFlags;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Boolean ContinuousImpedanceOn
        {
            get
            {
                return _ContinuousImpedanceOn;
            }
            set
            {
                ReportPropertyChanging("ContinuousImpedanceOn");
                _ContinuousImpedanceOn = StructuralObject.SetValidValue(value, "ContinuousImpedanceOn");
                ReportPropertyChanged("ContinuousImpedanceOn");
            }
        }
        private global::System.Boolean _ContinuousImpedanceOn;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.Nullable<global::System.Int32> HighImpedanceThreshold
        {
            // Nullable, unlike ImpedanceThreshold, so CreateCfgAmplifierSetup leaves it null and
            // Update may write null into it.
            get
            {
                return _HighImpedanceThreshold;
            }
            set
            {
                ReportPropertyChanging("HighImpedanceThreshold");
                _HighImpedanceThreshold = StructuralObject.SetValidValue(value, "HighImpedanceThreshold");
                ReportPropertyChanged("HighImpedanceThreshold");
            }
        }
        private Nullable<global::System.Int32> _HighImpedanceThreshold;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 ImpedanceThreshold
        {
            get
            {
                return _ImpedanceThreshold;
            }
            set
            {
                ReportPropertyChanging("ImpedanceThreshold");
                _ImpedanceThreshold = StructuralObject.SetValidValue(value, "ImpedanceThreshold");
                ReportPropertyChanged("ImpedanceThreshold");
            }
        }
        private global::System.Int32 _ImpedanceThreshold;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.Nullable<global::System.Int32> DCFilterType
        {
            get
            {
                return _DCFilterType;
            }
            set
            {
                ReportPropertyChanging("DCFilterType");
                _DCFilterType = StructuralObject.SetValidValue(value, "DCFilterType");
                ReportPropertyChanged("DCFilterType");
            }
        }
        private global::System.Nullable<global::System.Int32> _DCFilterType;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.Nullable<global::System.Int32> Gain
        {
            get
            {
                return _Gain;
            }
            set
            {
                ReportPropertyChanging("Gain");
                _Gain = StructuralObject.SetValidValue(value, "Gain");
                ReportPropertyChanged("Gain");
            }
        }
        private global::System.Nullable<global::System.Int32> _Gain;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.Nullable<global::System.Int32> GainAfterDCFilter
        {
            get
            {
                return _GainAfterDCFilter;
            }
            set
            {
                ReportPropertyChanging("GainAfterDCFilter");
                _GainAfterDCFilter = StructuralObject.SetValidValue(value, "GainAfterDCFilter");
                ReportPropertyChanged("GainAfterDCFilter");
            }
        }
        private global::System.Nullable<global::System.Int32> _GainAfterDCFilter;

        #endregion

        #region Navigation Properties
        
        [XmlIgnore]
        [SoapIgnore]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("ConfigModel", "FK_CfgAmplifierConfig_CfgAmplifier", "CfgAmplifier")]
        public CfgAmplifier CfgAmplifier
        {
            get
            {
                // Returns null when the related amplifier is neither loaded nor attached. That is
                // why Update skips its recording-mode check in that case, and why ConvertToInfo
                // fails.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<CfgAmplifier>("ConfigModel.FK_CfgAmplifierConfig_CfgAmplifier", "CfgAmplifier").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<CfgAmplifier>("ConfigModel.FK_CfgAmplifierConfig_CfgAmplifier", "CfgAmplifier").Value = value;
            }
        }
        /// <summary>
        /// Exposes the EntityReference itself so the amplifier can be loaded explicitly. Its setter
        /// ignores null, so the reference object cannot be removed.
        /// </summary>
        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<CfgAmplifier> CfgAmplifierReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<CfgAmplifier>("ConfigModel.FK_CfgAmplifierConfig_CfgAmplifier", "CfgAmplifier");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<CfgAmplifier>("ConfigModel.FK_CfgAmplifierConfig_CfgAmplifier", "CfgAmplifier", value);
                }
            }
        }
        
        /// <summary>
        /// Children reconciled by Update and read in input-number order by ConvertToInfo. XmlIgnore
        /// and SoapIgnore keep the collection out of XML and SOAP serialization, while DataMember
        /// keeps it in DataContract serialization.
        /// </summary>
        [XmlIgnore]
        [SoapIgnore]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("ConfigModel", "FK_CfgAmplifierInput_CfgAmplifierConfig", "CfgAmplifierSetupInput")]
        public EntityCollection<CfgAmplifierSetupInput> CfgAmplifierSetupInputs
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<CfgAmplifierSetupInput>("ConfigModel.FK_CfgAmplifierInput_CfgAmplifierConfig", "CfgAmplifierSetupInput");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<CfgAmplifierSetupInput>("ConfigModel.FK_CfgAmplifierInput_CfgAmplifierConfig", "CfgAmplifierSetupInput", value);
                }
            }
        }
        
        /// <summary>
        /// Related perspectives. No method here reads or changes them, and the setter ignores null
        /// just like the other collection setter.
        /// </summary>
        [XmlIgnore]
        [SoapIgnore]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("ConfigModel", "FK_CfgPerspective_CfgAmplifierSetup", "CfgPerspective")]
        public EntityCollection<CfgPerspective> CfgPerspectives
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<CfgPerspective>("ConfigModel.FK_CfgPerspective_CfgAmplifierSetup", "CfgPerspective");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<CfgPerspective>("ConfigModel.FK_CfgPerspective_CfgAmplifierSetup", "CfgPerspective", value);
                }
            }
        }
        #endregion
    }
}
