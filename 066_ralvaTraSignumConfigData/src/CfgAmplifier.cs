/*
 * Maps an amplifier configuration row and its collection of inputs onto Entity Framework entities
 * and converts them into an amplifier description. ConvertToInfo builds one SamplingRate from the
 * stored maximum and uses it for the description's common rate. It hands the same instance to
 * every input's conversion, so the amplifier and its inputs share one rate. Scalar setters bracket
 * each store with change reports for the object context, and the inputs hang off the amplifier
 * through the relationship manager.
 */
namespace ralvaTra.Signum.Config.Data
{
    using System;
    using System.Data.Objects.DataClasses;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;

    /// <summary>
    /// IsReference on the data contract keeps object identity during serialization, which lets the
    /// amplifier-to-input and input-to-amplifier links serialize as a cycle.
    /// </summary>
    [Serializable]
    [DataContract(IsReference=true)]
    [EdmEntityType(NamespaceName="ConfigModel", Name="CfgAmplifier")]
    public class CfgAmplifier : EntityObject, ralvaTra.Signum.Data.ICfgBase
    {
        private Guid _AmplifierId;
        private string _AmplifierName;
        private string _AmplifierNode;
        /// <summary>
        /// Nullable, unlike the other numeric fields; null means no maximum was stored.
        /// </summary>
        private Nullable<int> _MaxSamplingRate;
        private string _AmplifierAssemblyName;
        private string _AmplifierSetupViewClassName;
        private string _Version;
        private int _SupportedRecordingModes;

        public ralvaTra.Signum.Data.ISettingsInfo ConvertToInfo()
        {
            // A null MaxSamplingRate falls back to 256. For example, a row with no stored maximum
            // yields a rate of 256 for both the description's common rate and each input's type
            // conversion.
            var maxSamplingRate = new ralvaTra.Signum.Data.SamplingRate(this.MaxSamplingRate ?? 256);
            // SupportedRecordingModes is cast straight to the RecordingModes enum without a range
            // check, so any stored integer passes through. The inputs are converted and copied
            // into an array here, so the collection is read at this call and not later.
            return new ralvaTra.Signum.Data.AmplifierDescription
                       {
                           AmplifierDescriptionId = this.AmplifierId,
                           AmplifierNode = this.AmplifierNode,
                           AmplifierAssemblyName = this.AmplifierAssemblyName,
                           AmplifierSetupViewClassName = this._AmplifierSetupViewClassName,
                           CommonSamplingRate = (int)maxSamplingRate,
                           Name = this.AmplifierName,
						   SupportedRecordingModes = (ralvaTra.Signum.Data.RecordingModes)this.SupportedRecordingModes,
                           AmplifierInputs = this.CfgAmplifierInputs.Select(i => i.ConvertToInfo(maxSamplingRate)).Cast<ralvaTra.Signum.Data.AmplifierInput>().ToArray(),
                       };
        }

        /// <summary>
        /// Fills only the key, the two required names and the recording modes, so MaxSamplingRate,
        /// the nullable strings and the inputs collection start empty. Passing null for either name
        /// throws, because those setters reject null.
        /// </summary>
        public static CfgAmplifier CreateCfgAmplifier(Guid amplifierId, string amplifierName,
                                                      string amplifierNode, int supportedRecordingModes)
        {
            return new CfgAmplifier
                       {
                           AmplifierId = amplifierId,
                           AmplifierName = amplifierName,
                           AmplifierNode = amplifierNode,
                           SupportedRecordingModes = supportedRecordingModes,
                       };
        }

        [EdmScalarProperty(EntityKeyProperty=true, IsNullable=false)]
		[DataMember()]
        public Guid AmplifierId
        {
            get
            {
                return this._AmplifierId;
            }
            set
            {
                // Assigning the current key again raises no change reports; any other value goes
                // through the usual changing and changed pair.
                if (this._AmplifierId != value)
                {
                    this.ReportPropertyChanging("AmplifierId");
                    this._AmplifierId = StructuralObject.SetValidValue(value, "AmplifierId");
                    this.ReportPropertyChanged("AmplifierId");
                }
            }
        }

        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
		[DataMember()]
        public string AmplifierName
        {
            get
            {
                return this._AmplifierName;
            }
            set
            {
                this.ReportPropertyChanging("AmplifierName");
                // The false argument marks the column as non-nullable, so a null name is rejected
                // with an exception instead of being stored.
                this._AmplifierName = StructuralObject.SetValidValue(value, false, "AmplifierName");
                this.ReportPropertyChanged("AmplifierName");
            }
        }

        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
		[DataMember()]
        public string AmplifierNode
        {
            get
            {
                return this._AmplifierNode;
            }
            set
            {
                this.ReportPropertyChanging("AmplifierNode");
                this._AmplifierNode = StructuralObject.SetValidValue(value, false, "AmplifierNode");
                this.ReportPropertyChanged("AmplifierNode");
            }
        }

        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=true)]
		[DataMember()]
        public Nullable<int> MaxSamplingRate
        {
            get
            {
                return this._MaxSamplingRate;
            }
            set
            {
                this.ReportPropertyChanging("MaxSamplingRate");
                // Null is accepted here, and ConvertToInfo later replaces it with 256.
                this._MaxSamplingRate = StructuralObject.SetValidValue(value, "MaxSamplingRate");
                this.ReportPropertyChanged("MaxSamplingRate");
            }
        }

        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=true)]
		[DataMember()]
        public string AmplifierAssemblyName
        {
            get
            {
                return this._AmplifierAssemblyName;
            }
            set
            {
                this.ReportPropertyChanging("AmplifierAssemblyName");
                // The true argument allows null, unlike the name and node setters.
                this._AmplifierAssemblyName = StructuralObject.SetValidValue(value, true, "AmplifierAssemblyName");
                this.ReportPropertyChanged("AmplifierAssemblyName");
            }
        }

        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=true)]
		[DataMember()]
        public string AmplifierSetupViewClassName
        {
            get
            {
                return this._AmplifierSetupViewClassName;
            }
            set
            {
                this.ReportPropertyChanging("AmplifierSetupViewClassName");
                this._AmplifierSetupViewClassName = StructuralObject.SetValidValue(value, true, "AmplifierSetupViewClassName");
                this.ReportPropertyChanged("AmplifierSetupViewClassName");
            }
        }

        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=true)]
		[DataMember()]
        public string Version
        {
            get
            {
                return this._Version;
            }
            set
            {
                this.ReportPropertyChanging("Version");
                this._Version = StructuralObject.SetValidValue(value, true, "Version");
                this.ReportPropertyChanged("Version");
            }
        }

        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
		[DataMember()]
        public int SupportedRecordingModes
        {
            get
            {
                return this._SupportedRecordingModes;
            }
            set
            {
                this.ReportPropertyChanging("SupportedRecordingModes");
                // Stored as a plain int; ConvertToInfo reinterprets it as a RecordingModes value.
                this._SupportedRecordingModes = StructuralObject.SetValidValue(value, "SupportedRecordingModes");
                this.ReportPropertyChanged("SupportedRecordingModes");
            }
        }

        [XmlIgnore()]
        [SoapIgnore()]
        [DataMember()]
        [EdmRelationshipNavigationProperty("ConfigModel", "FK_CfgAmplifierInput_CfgAmplifier", "CfgAmplifierInput")]
        public EntityCollection<CfgAmplifierInput> CfgAmplifierInputs
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<CfgAmplifierInput>("ConfigModel.FK_CfgAmplifierInput_CfgAmplifier", "CfgAmplifierInput");
            }
            set
            {
                // A null assignment is ignored, and the collection already attached is kept.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<CfgAmplifierInput>("ConfigModel.FK_CfgAmplifierInput_CfgAmplifier", "CfgAmplifierInput", value);
                }
            }
        }
    }
}
