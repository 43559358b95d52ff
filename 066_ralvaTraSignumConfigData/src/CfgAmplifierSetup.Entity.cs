/*
 * Maps a stored amplifier setup and its per-input rows, and converts them to and from the
 * AmplifierSetup info object. Update writes an info object into the row. It first checks the
 * sampling rate and recording mode against the linked CfgAmplifier when that amplifier is loaded.
 * It then writes the scalars and reconciles the CfgAmplifierSetupInputs collection by
 * AmplifierInputId: it removes rows for missing channels, adds rows for new channels and updates
 * the rest. ConvertToInfo reads the data back, pulling amplifier details from CfgAmplifier and
 * building channels from each input row ordered by input number. That path needs CfgAmplifier,
 * each input's CfgAmplifierInput and each input's CfgLabel loaded.
 */
#pragma warning disable 1591

namespace ralvaTra.Signum.Config.Data
{
    using ralvaTra.Signum.Data;
    using System.CodeDom.Compiler;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data.Objects.DataClasses;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;
    using System;
    
    [DataContract(IsReference=true)]
    [Serializable()]
    [EdmEntityTypeAttribute(NamespaceName="ConfigModel", Name="CfgAmplifierSetup")]
    public partial class CfgAmplifierSetup : EntityObject, ralvaTra.Signum.Data.ICfgBase
    {
        #region Factory Method
        /// <summary>
        /// Parameterless constructor for Entity Framework materialization and for the static
        /// factory. No amplifier is attached, so ConvertToInfo fails and Update skips its amplifier
        /// checks until CfgAmplifier is loaded.
        /// </summary>
        public CfgAmplifierSetup()
        {

        }

        /// <summary>
        /// The key is set before Update runs because Update passes AmplifierSetupId to every new
        /// CfgAmplifierSetupInput; setting it afterwards would leave the added input rows with an
        /// empty setup id.
        /// </summary>
        public CfgAmplifierSetup(AmplifierSetup setup)
        {
            AmplifierSetupId = setup.AmplifierSetupId;
            Update(setup);
        }

        /// <summary>
        /// CommonSamplingRate is stored as an int and wrapped in a SamplingRate here. Every input
        /// row gets that common rate, so rows without an override inherit it. Channels are sorted
        /// by the linked input's AmplifierInputNumber, so their order does not depend on collection
        /// order. For example, inputs numbered 3, 1 and 2 come out as 1, 2, 3. The stored
        /// RecordingMode integer is cast back to RecordingModes.
        /// </summary>
        public ISettingsInfo ConvertToInfo()
        {
            return new AmplifierSetup
                {
                    AmplifierSetupId = AmplifierSetupId,
                    AmplifierId = CfgAmplifier.AmplifierId,
                    AmplifierNode = CfgAmplifier.AmplifierNode,
                    AmplifierAssemblyName = CfgAmplifier.AmplifierAssemblyName,
                    AmplifierSetupViewClassName = CfgAmplifier.AmplifierSetupViewClassName,
                    CommonSamplingRate = new SamplingRate(CommonSamplingRate),
                    Name = Name,
                    RecordingMode = (RecordingModes)RecordingMode,
                    Channels = new ChannelDescriptions(CfgAmplifierSetupInputs.OrderBy(i => i.CfgAmplifierInput.AmplifierInputNumber).Select(i => i.GetChannelDescription(new SamplingRate(CommonSamplingRate))))
                };
        }

        #endregion
        #region Methods

        /// <summary>
        /// Update a Amplifier setup instance.
        /// </summary>
        /// <param name="setup">The setup from which to copy the data</param>
        public void Update(AmplifierSetup setup)
        {
            // Guid.Empty means the caller gave no amplifier, so the current AmplifierId is kept.
            // Any other id replaces it.
            if (setup.AmplifierId != Guid.Empty)
                AmplifierId = setup.AmplifierId;

            // Both checks run before any field is written, so a rejected setup leaves this row
            // unchanged. They read CfgAmplifier and are skipped when it is not loaded, as on a
            // fresh entity built by the converting constructor.
            if (CfgAmplifier != null && (double) setup.CommonSamplingRate > CfgAmplifier.MaxSamplingRate)
                throw new NotSupportedException(string.Format("The sampling rate {0} is not supported by this amplifier (max {1})",setup.CommonSamplingRate,CfgAmplifier.MaxSamplingRate));

            // Subset test on bit flags: every bit set in the requested mode must also be set in
            // SupportedRecordingModes. With supported = 3, mode 2 gives 3 & 2 = 2 and passes,
            // while mode 4 gives 0, which is not 4, and throws. Mode 0 always passes.
            if (CfgAmplifier != null && (CfgAmplifier.SupportedRecordingModes & (int)setup.RecordingMode) !=  (int)setup.RecordingMode)
                throw new Exception(string.Format(
                    "Invalid recording mode. The supported modes are {0}",(RecordingModes) CfgAmplifier.SupportedRecordingModes));

            // The scalars are written only after both checks pass. The comparison above is strict,
            // so a rate equal to MaxSamplingRate is accepted.
            CommonSamplingRate = (int) setup.CommonSamplingRate;
            Name = setup.Name;
            RecordingMode = (int) setup.RecordingMode;

            // Lists stored inputs whose ids no longer appear in the incoming channels. ToList
            // takes a snapshot first, so the removal loop does not change CfgAmplifierSetupInputs
            // while Except is still enumerating it.
            var idsToRemove = CfgAmplifierSetupInputs.Select(i => i.AmplifierInputId).Except(setup.Channels.Select(i => i.AmplifierInputId)).ToList();
            // Single assumes each AmplifierInputId appears once in this setup's collection, which
            // matches the composite key of input id and setup id.
            foreach (var inputId in idsToRemove)
                CfgAmplifierSetupInputs.Remove(CfgAmplifierSetupInputs.Single(i => i.AmplifierInputId == inputId));

            // Runs after removal, so only kept or new ids remain to match. If the incoming
            // channels list the same new id twice, the first pass adds a row, the second finds it
            // and updates it, and the last description wins.
            foreach (var input in setup.Channels)
            {
                // SingleOrDefault returns null for an id not yet stored, which selects the add
                // branch.
                var inputSetup = CfgAmplifierSetupInputs.SingleOrDefault(i => i.AmplifierInputId == input.AmplifierInputId);
                if (inputSetup == null)
                    CfgAmplifierSetupInputs.Add(new CfgAmplifierSetupInput(AmplifierSetupId, input));
                else
                    inputSetup.Update(input);
            }
        }


        #endregion

        #region Primitive Properties
    
        /// <summary>
        /// Entity key; the guard skips notifications when the same id is assigned again.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMember()]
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
        /// Plain Guid column with no equality guard; Update writes it only when the incoming id is
        /// non-empty.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public global::System.Guid AmplifierId
        {
            get
            {
                return _AmplifierId;
            }
            set
            {
                OnAmplifierIdChanging(value);
                ReportPropertyChanging("AmplifierId");
                _AmplifierId = StructuralObject.SetValidValue(value, "AmplifierId");
                ReportPropertyChanged("AmplifierId");
                OnAmplifierIdChanged();
            }
        }
        private global::System.Guid _AmplifierId;
        partial void OnAmplifierIdChanging(global::System.Guid value);
        partial void OnAmplifierIdChanged();
    
        /// <summary>
        /// Non-nullable: SetValidValue throws for null, so Update fails at this point if setup.Name
        /// is null, after the rate and mode are already written.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public global::System.String Name
        {
            get
            {
                return _Name;
            }
            set
            {
                OnNameChanging(value);
                ReportPropertyChanging("Name");
                _Name = StructuralObject.SetValidValue(value, false, "Name");
                ReportPropertyChanged("Name");
                OnNameChanged();
            }
        }
        private global::System.String _Name;
        partial void OnNameChanging(global::System.String value);
        partial void OnNameChanged();
    
        /// <summary>
        /// Sampling rate shared by all input rows that store no rate of their own. It is held as an
        /// int and wrapped in SamplingRate on the way out.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public global::System.Int32 CommonSamplingRate
        {
            get
            {
                return _CommonSamplingRate;
            }
            set
            {
                OnCommonSamplingRateChanging(value);
                ReportPropertyChanging("CommonSamplingRate");
                _CommonSamplingRate = StructuralObject.SetValidValue(value, "CommonSamplingRate");
                ReportPropertyChanged("CommonSamplingRate");
                OnCommonSamplingRateChanged();
            }
        }
        private global::System.Int32 _CommonSamplingRate;
        partial void OnCommonSamplingRateChanging(global::System.Int32 value);
        partial void OnCommonSamplingRateChanged();
    
        /// <summary>
        /// Integer form of the RecordingModes flags; Update checks it against the amplifier's
        /// SupportedRecordingModes bitmask before storing it.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public global::System.Int32 RecordingMode
        {
            get
            {
                return _RecordingMode;
            }
            set
            {
                OnRecordingModeChanging(value);
                ReportPropertyChanging("RecordingMode");
                _RecordingMode = StructuralObject.SetValidValue(value, "RecordingMode");
                ReportPropertyChanged("RecordingMode");
                OnRecordingModeChanged();
            }
        }
        private global::System.Int32 _RecordingMode;
        partial void OnRecordingModeChanging(global::System.Int32 value);
        partial void OnRecordingModeChanged();

        #endregion

        #region Navigation Properties
    
        /// <summary>
        /// Related amplifier, read through the relationship manager. Value is null when the
        /// reference is not loaded, which is why Update's checks test it for null.
        /// </summary>
        [EdmRelationshipNavigationPropertyAttribute("ConfigModel", "FK_CfgAmplifierConfig_CfgAmplifier", "CfgAmplifier")]
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        public CfgAmplifier CfgAmplifier
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<CfgAmplifier>("ConfigModel.FK_CfgAmplifierConfig_CfgAmplifier", "CfgAmplifier").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<CfgAmplifier>("ConfigModel.FK_CfgAmplifierConfig_CfgAmplifier", "CfgAmplifier").Value = value;
            }
        }
        /// <summary>
        /// Assigning null is ignored; only a non-null reference is attached through
        /// InitializeRelatedReference.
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
                if (value != null)
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<CfgAmplifier>("ConfigModel.FK_CfgAmplifierConfig_CfgAmplifier", "CfgAmplifier", value);
                }
            }
        }
    
        /// <summary>
        /// Child input rows for this setup; Update removes, adds and updates them to match the
        /// incoming channel list.
        /// </summary>
        [EdmRelationshipNavigationPropertyAttribute("ConfigModel", "FK_CfgAmplifierInput_CfgAmplifierConfig", "CfgAmplifierSetupInput")]
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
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
        /// Perspectives tied to this setup; Update and ConvertToInfo do not read or change them.
        /// </summary>
        [EdmRelationshipNavigationPropertyAttribute("ConfigModel", "FK_CfgPerspective_CfgAmplifierSetup", "CfgPerspective")]
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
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
        #region Static Factory

        /// <summary>
        /// Create a new CfgAmplifierSetup object.
        /// </summary>
        /// <param name="amplifierSetupId">Initial value of the AmplifierSetupId property.</param>
        /// <param name="amplifierId">Initial value of the AmplifierId property.</param>
        /// <param name="name">Initial value of the Name property.</param>
        /// <param name="commonSamplingRate">Initial value of the CommonSamplingRate property.</param>
        /// <param name="recordingMode">Initial value of the RecordingMode property.</param>
        public static CfgAmplifierSetup CreateCfgAmplifierSetup(global::System.Guid amplifierSetupId, global::System.Guid amplifierId, global::System.String name, global::System.Int32 commonSamplingRate, global::System.Int32 recordingMode)
        {
            // Builds a setup with scalars only: no inputs and no loaded CfgAmplifier, so
            // ConvertToInfo needs the amplifier loaded before it can run.
            return new CfgAmplifierSetup
            {
                AmplifierSetupId = amplifierSetupId,
                AmplifierId = amplifierId,
                Name = name,
                CommonSamplingRate = commonSamplingRate,
                RecordingMode = recordingMode,
            };
        }

        #endregion
    }
}
#pragma warning restore 1591
