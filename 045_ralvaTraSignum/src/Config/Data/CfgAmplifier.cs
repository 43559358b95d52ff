/*
 * Maps a stored amplifier configuration row to and from the AmplifierDescription settings object.
 * It is an Entity Framework entity whose property setters report each change to the object context
 * for tracking. ConvertToInfo builds a description from this row and its related input rows,
 * handing every input one shared sampling rate. Update writes a description back, overwriting the
 * scalar fields and merging inputs by id. An amplifier with no stored maximum sampling rate is
 * described with a rate of 256, and Update then stores the description's rate, so a read followed
 * by a write turns an empty rate into that value.
 */
namespace ralvaTra.Signum.Config.Data
{
    using System;
    using System.Data.Objects.DataClasses;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;
    using ralvaTra.Signum.Data;
    using ralvaTra.Patient.Data;

    [Serializable()]
    [DataContract(IsReference=true)]
    [EdmEntityType(NamespaceName="ConfigModel", Name="CfgAmplifier")]
    public class CfgAmplifier : EntityObject, ICfgBase, ISyncable
    {
        /// <summary>
        /// Entity key. The equality check means that reassigning the current value raises no change
        /// notifications, so Update can assign an identical id without disturbing tracking; a
        /// different value is reported as a change to the key itself.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty=true, IsNullable=false)]
        [DataMember()]
        public System.Guid AmplifierId
        {
            get
            {
                return _AmplifierId;
            }
            set
            {
                if (_AmplifierId != value)
                {
                    this.ReportPropertyChanging("AmplifierId");
                    _AmplifierId = StructuralObject.SetValidValue(value, "AmplifierId");
                    this.ReportPropertyChanged("AmplifierId");
                }
            }
        }
        private System.Guid _AmplifierId;
    
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public string AmplifierName
        {
            get
            {
                return _AmplifierName;
            }
            set
            {
                this.ReportPropertyChanging("AmplifierName");
                // The false argument to SetValidValue marks the string as non-nullable, so the
                // framework rejects a null name instead of storing it; AmplifierNode below behaves
                // the same way.
                _AmplifierName = StructuralObject.SetValidValue(value, false, "AmplifierName");
                this.ReportPropertyChanged("AmplifierName");
            }
        }
        private string _AmplifierName;
    
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public string AmplifierNode
        {
            get
            {
                return _AmplifierNode;
            }
            set
            {
                this.ReportPropertyChanging("AmplifierNode");
                _AmplifierNode = StructuralObject.SetValidValue(value, false, "AmplifierNode");
                this.ReportPropertyChanged("AmplifierNode");
            }
        }
        private string _AmplifierNode;
    
        /// <summary>
        /// Nullable in the store. ConvertToInfo substitutes 256 when it is empty, and Update always
        /// fills it from the description's int CommonSamplingRate, so after an Update it is never
        /// null.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public Nullable<int> MaxSamplingRate
        {
            get
            {
                return _MaxSamplingRate;
            }
            set
            {
                this.ReportPropertyChanging("MaxSamplingRate");
                _MaxSamplingRate = StructuralObject.SetValidValue(value, "MaxSamplingRate");
                this.ReportPropertyChanged("MaxSamplingRate");
            }
        }
        private Nullable<int> _MaxSamplingRate;
    
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public string AmplifierAssemblyName
        {
            get
            {
                return _AmplifierAssemblyName;
            }
            set
            {
                this.ReportPropertyChanging("AmplifierAssemblyName");
                // Strings passed to SetValidValue with true, like this one and the External* names
                // below, accept null.
                _AmplifierAssemblyName = StructuralObject.SetValidValue(value, true, "AmplifierAssemblyName");
                this.ReportPropertyChanged("AmplifierAssemblyName");
            }
        }
        private string _AmplifierAssemblyName;
    
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public string AmplifierSetupViewClassName
        {
            get
            {
                return _AmplifierSetupViewClassName;
            }
            set
            {
                this.ReportPropertyChanging("AmplifierSetupViewClassName");
                _AmplifierSetupViewClassName = StructuralObject.SetValidValue(value, true, "AmplifierSetupViewClassName");
                this.ReportPropertyChanged("AmplifierSetupViewClassName");
            }
        }
        private string _AmplifierSetupViewClassName;
    
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public string Version
        {
            get
            {
                return _Version;
            }
            set
            {
                this.ReportPropertyChanging("Version");
                _Version = StructuralObject.SetValidValue(value, true, "Version");
                this.ReportPropertyChanged("Version");
            }
        }
        private string _Version;
    
        /// <summary>
        /// Stored as a plain int. ConvertToInfo casts it to the RecordingModes enum and Update
        /// casts it back, so the stored number is the enum's underlying value.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public int SupportedRecordingModes
        {
            get
            {
                return _SupportedRecordingModes;
            }
            set
            {
                this.ReportPropertyChanging("SupportedRecordingModes");
                _SupportedRecordingModes = StructuralObject.SetValidValue(value, "SupportedRecordingModes");
                this.ReportPropertyChanged("SupportedRecordingModes");
            }
        }
        private int _SupportedRecordingModes;
    
        /// <summary>
        /// Copied to and from the description as is; nothing in this class stamps the current time.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=true)]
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
    
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public int AmplifierOptions
        {
            get
            {
                return _AmplifierOptions;
            }
            set
            {
                this.ReportPropertyChanging("AmplifierOptions");
                _AmplifierOptions = StructuralObject.SetValidValue(value, "AmplifierOptions");
                this.ReportPropertyChanged("AmplifierOptions");
            }
        }
        private int _AmplifierOptions;

        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public string ExternalAssembly
        {
            get
            {
                return _ExternalAssembly;
            }
            set
            {
                this.ReportPropertyChanging("ExternalAssembly");
                _ExternalAssembly = StructuralObject.SetValidValue(value, true, "ExternalAssembly");
                this.ReportPropertyChanged("ExternalAssembly");
            }
        }
        private string _ExternalAssembly;
    
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public string ExternalConnectionName
        {
            get
            {
                return _ExternalConnectionName;
            }
            set
            {
                this.ReportPropertyChanging("ExternalConnectionName");
                _ExternalConnectionName = StructuralObject.SetValidValue(value, true, "ExternalConnectionName");
                this.ReportPropertyChanged("ExternalConnectionName");
            }
        }
        private string _ExternalConnectionName;
    
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public string ExternalCatchupConnectionName
        {
            get
            {
                return _ExternalCatchupConnectionName;
            }
            set
            {
                this.ReportPropertyChanging("ExternalCatchupConnectionName");
                _ExternalCatchupConnectionName = StructuralObject.SetValidValue(value, true, "ExternalCatchupConnectionName");
                this.ReportPropertyChanged("ExternalCatchupConnectionName");
            }
        }
        private string _ExternalCatchupConnectionName;

        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public string ExternalConfigConnectionName
        {
            get
            {
                return _ExternalConfigConnectionName;
            }
            set
            {
                this.ReportPropertyChanging("ExternalConfigConnectionName");
                _ExternalConfigConnectionName = StructuralObject.SetValidValue(value, true, "ExternalConfigConnectionName");
                this.ReportPropertyChanged("ExternalConfigConnectionName");
            }
        }
        private string _ExternalConfigConnectionName;

        /// <summary>
        /// Input rows linked through the FK_CfgAmplifierInput_CfgAmplifier relationship. The getter
        /// returns the collection held by the relationship manager; the setter only initializes the
        /// collection from a non-null value and silently ignores null.
        /// </summary>
        [XmlIgnoreAttribute()]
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
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<CfgAmplifierInput>("ConfigModel.FK_CfgAmplifierInput_CfgAmplifier", "CfgAmplifierInput", value);
                }
            }
        }
    
        /// <summary>
        /// Builds a detached entity with each non-nullable scalar set; the nullable fields and the
        /// inputs collection keep their defaults.
        /// </summary>
        public static CfgAmplifier CreateCfgAmplifier(global::System.Guid amplifierId, global::System.String amplifierName, global::System.String amplifierNode, global::System.Int32 supportedRecordingModes, global::System.Int32 amplifierOptions)
        {
            CfgAmplifier cfgAmplifier = new CfgAmplifier();
            cfgAmplifier.AmplifierId = amplifierId;
            cfgAmplifier.AmplifierName = amplifierName;
            cfgAmplifier.AmplifierNode = amplifierNode;
            cfgAmplifier.SupportedRecordingModes = supportedRecordingModes;
            cfgAmplifier.AmplifierOptions = amplifierOptions;
            return cfgAmplifier;
        }

        /// <summary>
        /// Exposes the key under a common name. It is read-only in effect, since the setter always
        /// throws NotSupportedException.
        /// </summary>
        public Guid UniqueId
        {
            get { return AmplifierId; }
            set { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Builds a new AmplifierDescription from the current field values. It enumerates
        /// CfgAmplifierInputs and converts each input with the same SamplingRate instance, so every
        /// input type reports the amplifier's rate rather than a rate of its own.
        /// </summary>
        public global::ralvaTra.Signum.Data.ISettingsInfo ConvertToInfo()
        {
            // An empty MaxSamplingRate falls back to 256. For example, a row with null here yields
            // SamplingRate(256), and a row holding 512 yields SamplingRate(512).
            var samplingRate = new SamplingRate(MaxSamplingRate.GetValueOrDefault(256));

            // CommonSamplingRate is taken by converting the SamplingRate to double and truncating
            // to int, so it comes from the same object handed to the inputs rather than from the
            // raw nullable field.
            var amplifier = new AmplifierDescription
            {
                AmplifierDescriptionId = AmplifierId,
                AmplifierNode = AmplifierNode,
                AmplifierAssemblyName = AmplifierAssemblyName,
                ExternalAssembly = ExternalAssembly,
                ExternalConnectionName = ExternalConnectionName,
                ExternalCatchupConnectionName = ExternalCatchupConnectionName,
                AmplifierSetupViewClassName = _AmplifierSetupViewClassName,
                CommonSamplingRate = (int)(double)samplingRate,
                Name = AmplifierName,
                SupportedRecordingModes = (RecordingModes)SupportedRecordingModes,
                AmplifierInputs = CfgAmplifierInputs.Select(i => i.ConvertToInfo(samplingRate)).ToArray(),
                AmplifierOptions = AmplifierOptions,
                LastUpdated = LastUpdated
            };
            return amplifier;
        }

        /// <summary>
        /// Overwrites this row from a description and merges its inputs. Scalars are replaced
        /// wholesale, including nullable ones that arrive as null. Inputs are matched by
        /// AmplifierInputId: existing ones are updated in place and unknown ones are added, while
        /// stored inputs absent from the description are left as they are. The id is settled before
        /// the loop because new inputs take AmplifierId from this row.
        /// </summary>
        public void Update(global::ralvaTra.Signum.Data.AmplifierDescription amplifier)
        {
            // An empty id in the description means the current key is kept. Any other value
            // replaces it, and an equal value is a no-op because of the guard in the AmplifierId
            // setter.
            if (amplifier.AmplifierDescriptionId != Guid.Empty)
            {
                AmplifierId = amplifier.AmplifierDescriptionId;
            }
            AmplifierName = amplifier.Name;
            AmplifierNode = amplifier.AmplifierNode;
            MaxSamplingRate = amplifier.CommonSamplingRate;
            AmplifierAssemblyName = amplifier.AmplifierAssemblyName;
            AmplifierSetupViewClassName = amplifier.AmplifierSetupViewClassName;
            ExternalAssembly = amplifier.ExternalAssembly;
            ExternalConnectionName = amplifier.ExternalConnectionName;
            ExternalCatchupConnectionName = amplifier.ExternalCatchupConnectionName;
            SupportedRecordingModes = (int)amplifier.SupportedRecordingModes;
            LastUpdated = amplifier.LastUpdated;
            AmplifierOptions = amplifier.AmplifierOptions;
            // Each incoming input is looked up among the stored inputs by id. SingleOrDefault
            // returns null when none matches and throws if more than one stored input carries that
            // id.
            foreach (var input in amplifier.AmplifierInputs)
            {
                // ReSharper disable once LoopCanBeConvertedToQuery
                var dbInput = CfgAmplifierInputs.SingleOrDefault(i => i.AmplifierInputId == input.AmplifierInputId);
                // No match: a new input row is created under this amplifier's possibly
                // just-assigned id and added to the related collection.
                if (dbInput == null)
                {
                    CfgAmplifierInputs.Add(new CfgAmplifierInput(AmplifierId, input));
                }
                else
                {
                    // Match: the stored row is refreshed from the incoming input, and its parent
                    // id stays as it was.
                    dbInput.Update(input);
                }
            }
        }
    }
}
