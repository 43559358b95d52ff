/*
 * Holds Entity Framework entity classes for the configuration model: the per-setup settings of one
 * amplifier input, one camera's connection and stream settings, and an event category. Each class
 * converts between its stored columns and the matching objects in ralvaTra.Signum.Data. The two
 * settings classes take data in through constructors and CopyFrom, Update or Apply, and all three
 * hand it back through ConvertToInfo (plus GetChannelDescription for inputs). Every property
 * setter brackets the field write with ReportPropertyChanging and ReportPropertyChanged so the
 * ObjectContext change tracker sees the edit. Conversions of an amplifier setup input read through
 * navigation references, so those related entities must be loaded first.
 */
namespace ralvaTra.Signum.Config.Data
{
    using System;
    using System.ComponentModel;
    using System.Data.Objects.DataClasses;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;
    
    /// <summary>
    /// Stores how one amplifier input is used inside one amplifier setup. The row is keyed by the
    /// pair AmplifierInputId and AmplifierSetupId. SamplingRate doubles as a flag: null means the
    /// input follows the setup's common sampling rate, and a value means it has its own rate.
    /// DataContract IsReference=true makes the serializer keep shared references and cycles, which
    /// the navigation properties can create.
    /// </summary>
    [Serializable]
    [EdmEntityTypeAttribute(NamespaceName="ConfigModel", Name="CfgAmplifierSetupInput")]
    [DataContractAttribute(IsReference=true)]
    public class CfgAmplifierSetupInput : EntityObject
    {
        #region Constructors
    
        /// <summary>
        /// Parameterless constructor; the factory method below starts from it, and Entity Framework
        /// materialization needs one.
        /// </summary>
        public CfgAmplifierSetupInput()
        {
        }
    
        /// <summary>
        /// Builds a new row for the given setup from a channel description. Only AmplifierSetupId
        /// comes from the argument; every other column comes from CopyFrom. Navigation references
        /// stay unset here, and ConvertToInfo and GetChannelDescription cannot run until they are
        /// attached.
        /// </summary>
        public CfgAmplifierSetupInput(global::System.Guid amplifierSetupId, ralvaTra.Signum.Data.ChannelDescription input)
        {
                this.AmplifierSetupId = amplifierSetupId;
                CopyFrom(input);
        }
    
        /// <summary>
        /// Copies the editable columns from a channel description, including the AmplifierInputId
        /// key. Because the key setter skips equal values, copying the row's own id again raises no
        /// change notification.
        /// </summary>
        internal void CopyFrom(ralvaTra.Signum.Data.ChannelDescription input)
        {
            this.AmplifierInputId = input.AmplifierInputId;
            this.InputReference = input.InputReference;
            this.LabelName = input.LabelName;
    
            // Encodes the common-rate flag into nullability. For example, UseCommonSamplingRate
            // false with a rate of 512 stores 512. UseCommonSamplingRate true stores null,
            // whatever rate the input carries, so its own rate is dropped.
            if (input.UseCommonSamplingRate == false)
            {
                    this.SamplingRate = (int)input.SamplingRate;
             }
             else
             {
                    this.SamplingRate = null;
             }
    
            this.On = input.On;
            // This stored SD_ACDCType is written from the input, but GetChannelDescription reads
            // its SD_ACDCType from the label's series description instead of from this column.
            this.SD_ACDCType = input.SD_ACDCType;
        }
    
        /// <summary>
        /// Builds the data-layer AmplifierInput. The index, hardware channel and type come from the
        /// related CfgAmplifierInput and its CfgAmplifierInputType, so both must be loaded or the
        /// member access throws NullReferenceException. The type receives the effective rate:
        /// commonSamplingRate when SamplingRate is null, otherwise a new SamplingRate built from
        /// the stored int. For example, a stored 256 gives new SamplingRate(256), and
        /// UseCommonSamplingRate comes out false.
        /// </summary>
        public ralvaTra.Signum.Data.AmplifierInput ConvertToInfo(ralvaTra.Signum.Data.SamplingRate commonSamplingRate)
        {
            return new ralvaTra.Signum.Data.AmplifierInput()
            {
                AmplifierInputId = AmplifierInputId,
                AmplifierInputIndex = CfgAmplifierInput.AmplifierInputNumber,
                HardwareChannel = CfgAmplifierInput.HardwareChannel,
                InputReference = InputReference,
                LabelName = LabelName,
                UseCommonSamplingRate = (SamplingRate == null), 
                Type = CfgAmplifierInput.CfgAmplifierInputType.ConvertToInfo(SamplingRate == null ? commonSamplingRate : new ralvaTra.Signum.Data.SamplingRate((int)SamplingRate))
            };
        }
    
        /// <summary>
        /// Builds a full ChannelDescription for the given amplifier. It needs CfgAmplifierInput,
        /// its CfgAmplifierInputType, CfgLabel and CfgLabel.CfgSeriesDescription all loaded.
        /// Resolution and offset come from AmplifierBase, keyed by amplifier id, input type id,
        /// hardware channel and dcFilterValue. The input number is narrowed to short for
        /// ChannelIndex. The sampling rate is resolved the same way as in ConvertToInfo, so null
        /// yields commonSamplingRate.
        /// </summary>
        public ralvaTra.Signum.Data.ChannelDescription GetChannelDescription(Guid amplifierId, ralvaTra.Signum.Data.SamplingRate commonSamplingRate, double dcFilterValue)
        {
            return new ralvaTra.Signum.Data.ChannelDescription() 
            { AmplifierInputId = AmplifierInputId,
              ChannelIndex = (short)CfgAmplifierInput.AmplifierInputNumber, 
              HardwareChannel = CfgAmplifierInput.HardwareChannel, 
              InputReference = InputReference,
              LabelName = LabelName,
              UseCommonSamplingRate = (SamplingRate == null),
              Bipolar = CfgAmplifierInput.CfgAmplifierInputType.Bipolar,
              PhysicalDimension = CfgAmplifierInput.CfgAmplifierInputType.PhysicalDimension,
              Resolution = ralvaTra.Signum.Data.AmplifierBase.GetResolution(amplifierId, CfgAmplifierInput.CfgAmplifierInputType.AmplifierInputTypeId, CfgAmplifierInput.HardwareChannel, dcFilterValue),
              Offset = ralvaTra.Signum.Data.AmplifierBase.GetOffset(amplifierId, CfgAmplifierInput.CfgAmplifierInputType.AmplifierInputTypeId, CfgAmplifierInput.HardwareChannel, dcFilterValue, 0.0d),
              SamplingRate = SamplingRate == null ? commonSamplingRate : new ralvaTra.Signum.Data.SamplingRate((int)SamplingRate),
              On = On, 
              SeriesDescriptionId = CfgLabel.SeriesDescriptionId,
              SD_ACDCType = CfgLabel.CfgSeriesDescription.ACDCType
            };
        }
    
        /// <summary>
        /// Entry point for refreshing an existing row; it applies the same column copy as the
        /// constructor and leaves AmplifierSetupId and the navigation references untouched.
        /// </summary>
        internal void Update(ralvaTra.Signum.Data.ChannelDescription input)
        {
            CopyFrom(input);
        }
    
        #endregion
    
        #region Factory Method
    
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
            // Sets only the columns the model declares non-nullable. SamplingRate and SD_ACDCType
            // stay null, so a row made here uses the common sampling rate until one is set.
            CfgAmplifierSetupInput cfgAmplifierSetupInput = new CfgAmplifierSetupInput();
            cfgAmplifierSetupInput.AmplifierInputId = amplifierInputId;
            cfgAmplifierSetupInput.AmplifierSetupId = amplifierSetupId;
            cfgAmplifierSetupInput.LabelName = labelName;
            cfgAmplifierSetupInput.InputReference = inputReference;
            cfgAmplifierSetupInput.On = on;
            return cfgAmplifierSetupInput;
        }
        #endregion
        #region Primitive Properties
    
        /// <summary>
        /// First half of the composite entity key. Together with AmplifierSetupId it identifies the
        /// row in the ObjectContext.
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
                // Key setters return early when the value is unchanged, so assigning the same id
                // never reports a change.
                if (_AmplifierInputId != value)
                {
                    // ReportPropertyChanging must come before the field write and
                    // ReportPropertyChanged after it; the change tracker pairs the two calls
                    // around the new value.
                    ReportPropertyChanging("AmplifierInputId");
                    _AmplifierInputId = StructuralObject.SetValidValue(value, "AmplifierInputId");
                    ReportPropertyChanged("AmplifierInputId");
                }
            }
        }
        private global::System.Guid _AmplifierInputId;
    
        /// <summary>
        /// Second half of the composite key; the constructor taking a channel description sets it
        /// from its first argument.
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
                    ReportPropertyChanging("AmplifierSetupId");
                    _AmplifierSetupId = StructuralObject.SetValidValue(value, "AmplifierSetupId");
                    ReportPropertyChanged("AmplifierSetupId");
                }
            }
        }
        private global::System.Guid _AmplifierSetupId;
    
        /// <summary>
        /// Non-key properties have no equality guard, so every assignment reports a change even
        /// when the value is the same.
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
                ReportPropertyChanging("LabelName");
                // Passing false as isNullable makes SetValidValue reject null with an exception,
                // matching IsNullable=false on the column.
                _LabelName = StructuralObject.SetValidValue(value, false, "LabelName");
                ReportPropertyChanged("LabelName");
            }
        }
        private global::System.String _LabelName;
    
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
                ReportPropertyChanging("InputReference");
                _InputReference = StructuralObject.SetValidValue(value, false, "InputReference");
                ReportPropertyChanged("InputReference");
            }
        }
        private global::System.String _InputReference;
    
        /// <summary>
        /// Nullable per-input rate. Null means the common rate applies; CopyFrom, ConvertToInfo and
        /// GetChannelDescription all depend on that convention.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Int32> SamplingRate
        {
            get
            {
                return _SamplingRate;
            }
            set
            {
                ReportPropertyChanging("SamplingRate");
                _SamplingRate = StructuralObject.SetValidValue(value, "SamplingRate");
                ReportPropertyChanged("SamplingRate");
            }
        }
        private Nullable<global::System.Int32> _SamplingRate;
    
        /// <summary>
        /// Non-nullable on flag, copied both ways between this row and the channel description.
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
                ReportPropertyChanging("On");
                _On = StructuralObject.SetValidValue(value, "On");
                ReportPropertyChanged("On");
            }
        }
        private global::System.Boolean _On;
    
        /// <summary>
        /// Nullable int column set only by CopyFrom; the factory method leaves it null.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Int32> SD_ACDCType
        {
            get
            {
                return _SD_ACDCType;
            }
            set
            {
                ReportPropertyChanging("SD_ACDCType");
                _SD_ACDCType = StructuralObject.SetValidValue(value, "SD_ACDCType");
                ReportPropertyChanged("SD_ACDCType");
            }
        }
        private Nullable<global::System.Int32> _SD_ACDCType;

        #endregion

        #region Navigation Properties
    
        /// <summary>
        /// Related amplifier input resolved through the RelationshipManager under the named
        /// relationship and role; both strings must match the ConfigModel association. XmlIgnore
        /// and SoapIgnore keep XML serializers from following the entity graph, while DataMember
        /// keeps the property in DataContract serialization.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("ConfigModel", "FK_CfgAmplifierConfigInput_CfgAmplifierInput", "CfgAmplifierInput")]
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
    
        /// <summary>
        /// Exposes the EntityReference itself so callers can load or inspect the relationship.
        /// </summary>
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
                // A null value is ignored; a non-null reference is attached through
                // InitializeRelatedReference, which the DataContract serializer uses when
                // rebuilding the entity.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<CfgAmplifierInput>("ConfigModel.FK_CfgAmplifierConfigInput_CfgAmplifierInput", "CfgAmplifierInput", value);
                }
            }
        }
    
        /// <summary>
        /// Owning amplifier setup, reached through a different association than the input above.
        /// The getter and setter must use identical relationship and role names.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("ConfigModel", "FK_CfgAmplifierInput_CfgAmplifierConfig", "CfgAmplifierSetup")]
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
        /// Reference wrapper for the setup relationship; its setter skips null the same way as
        /// CfgAmplifierInputReference.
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
        /// Related label. GetChannelDescription reads SeriesDescriptionId and the series
        /// description's ACDCType through it, so it must be loaded before that call.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("ConfigModel", "FK_CfgAmplifierInput_CfgLabel", "CfgLabel")]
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
        /// Reference wrapper for the label relationship; assigning null leaves the existing
        /// reference as it is.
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
    
    /// <summary>
    /// Persists one camera's connection, credential and stream settings, keyed by CameraGuid. It
    /// converts to and from CameraSetting and implements ICfgBase through ConvertToInfo. Status is
    /// stored as an int and quality as a string, and both are converted back to typed values on the
    /// way out.
    /// </summary>
    [Serializable]
    [EdmEntityTypeAttribute(NamespaceName="ConfigModel", Name="CfgCameraSetting")]
    [DataContractAttribute(IsReference=true)]
    public class CfgCameraSetting : EntityObject, ralvaTra.Signum.Data.ICfgBase
    {
        #region Constructors
        public CfgCameraSetting()
        {
        }
    
        /// <summary>
        /// Builds a row entirely from a data-layer CameraSetting, including its CameraGuid key.
        /// </summary>
        public CfgCameraSetting(ralvaTra.Signum.Data.CameraSetting item)
        {
            CopyFrom(item);
        }
    
        /// <summary>
        /// Copies a CameraSetting into the columns, adapting types and nulls. It is also the body
        /// of Apply, so updates follow the same rules.
        /// </summary>
        internal void CopyFrom(ralvaTra.Signum.Data.CameraSetting item)
        {
            this.CameraGuid = item.CameraGuid;
            this.CameraKey = item.CameraKey;
            this.Protocol = item.Protocol;
            this.Username = item.Username;
            this.Password = item.Password;
            // CameraIP is a non-nullable column and its setter rejects null, so a missing address
            // is stored as an empty string.
            this.CameraIP = item.CameraIP == null ? "" : item.CameraIP;
            this.CameraPort = item.CameraPort;
            this.CameraStreamString = item.CameraStreamString;
            // The status is stored as its int value, and ConvertToInfo parses it back into the
            // enum.
            this.SetStatus = (int)item.SetStatus;
            this.CameraBitrate = item.CameraBitrate;
            this.CameraOSDName = item.CameraOSDName;
            this.TCPEnabled = item.TCPEnabled;
            this.VideoCameraSyncShift = item.VideoCameraSyncShift; // VideoCameraSyncShift
            // The data object carries a nullable flag; null is stored as false because the column
            // is non-nullable.
            this.WriteSPSPPSToHeader = item.WriteSPSPPSToHeader ?? false;

            // When the incoming resolution is null, both resolution columns keep their previous
            // values instead of being cleared.
            if (item.CameraResolution != null)
            {
                this.CameraHResolution = item.CameraResolution.CameraHorizontResolution;
                this.CameraVResolution = item.CameraResolution.CameraVerticalResolution;
            }
    
            // Quality is kept as text, and ConvertToInfo parses it back with int.TryParse; text
            // that does not parse, such as an empty string, comes back as a null quality.
            this.CameraStreamQuality = item.CameraQuality.ToString();
        }
    
    
        /// <summary>
        /// Copies one row into another. Unlike the CameraSetting overload, it copies resolution and
        /// IP as they are, including nulls.
        /// </summary>
        public void CopyFrom(CfgCameraSetting item, bool copyGuid = false)
        {
            // CameraGuid is the entity key, so it is copied only on request. The default false
            // lets a row take another's settings while keeping its own identity.
            if (copyGuid)
            {
                this.CameraGuid = item.CameraGuid;
            }
            this.CameraKey = item.CameraKey;
            this.Protocol = item.Protocol;
            this.Username = item.Username;
            this.Password = item.Password;
            this.CameraIP = item.CameraIP;
            this.CameraPort = item.CameraPort;
            this.CameraStreamString = item.CameraStreamString;
            this.SetStatus = item.SetStatus;
            this.CameraBitrate = item.CameraBitrate;
            this.CameraOSDName = item.CameraOSDName;
            this.TCPEnabled = item.TCPEnabled;
            this.VideoCameraSyncShift = item.VideoCameraSyncShift; // VideoCameraSyncShift
            this.WriteSPSPPSToHeader = item.WriteSPSPPSToHeader;
            this.CameraHResolution = item.CameraHResolution;
            this.CameraVResolution = item.CameraVResolution;
            this.CameraStreamQuality = item.CameraStreamQuality;
        }
    
        /// <summary>
        /// Typed shortcut over ConvertToInfo. The cast always succeeds because ConvertToInfo always
        /// returns a new CameraSetting.
        /// </summary>
        public ralvaTra.Signum.Data.CameraSetting ConvertToCameraSetting()
        {
            return (ralvaTra.Signum.Data.CameraSetting)ConvertToInfo();
        }
    
        /// <summary>
        /// Builds a CameraSetting from the columns. It converts the status int to the enum,
        /// substitutes a default password for an admin user with an empty password, parses the
        /// quality text, and sets a resolution only when both dimensions are stored.
        /// </summary>
        public ralvaTra.Signum.Data.ISettingsInfo ConvertToInfo()
        {
            // The int is rendered as decimal text and parsed into CameraSetStatusEnum. NotActive
            // is used only when that parse fails.
            if (!Enum.TryParse<ralvaTra.Signum.Data.CameraSetStatusEnum>(SetStatus.ToString(), out var setStatus))
            {
                setStatus = ralvaTra.Signum.Data.CameraSetStatusEnum.NotActive;
            }

            // Wenn der Benutzer ADMIN ist, aber das Passwort nicht gesetzt ist, dann wird das
            // Standardpasswort der Kamera verwendet - im Datenbankeintrag bleibt das Passwort leer.
            var pwd = Password;
            // The user name check ignores case, so "Admin" and "ADMIN" also match. The null check
            // must come first because ToLowerInvariant on a null user name would throw. The
            // substitution changes only the local pwd, never the Password property.
            if (Username != null && Username.ToLowerInvariant() == "admin" && string.IsNullOrEmpty(Password))
            {
                pwd = "CAMERA_DEFAULT_PASSWORD";
            }

            int qualityInt;
            int? quality = null;
            // For example, "80" gives quality 80, while "high" or null leave quality null.
            if (int.TryParse(CameraStreamQuality, out qualityInt))
            {
                quality = qualityInt;
            }

            var setting = new ralvaTra.Signum.Data.CameraSetting
            {
                CameraGuid = CameraGuid,
                CameraKey = CameraKey,
                Protocol = Protocol,
                Username = Username,
                Password = pwd,
                CameraIP = CameraIP,
                CameraPort = CameraPort,
                CameraStreamString = CameraStreamString,
                SetStatus = setStatus,
                CameraBitrate = CameraBitrate,
                CameraOSDName = CameraOSDName,
                CameraQuality = quality,
                TCPEnabled = TCPEnabled,
                VideoCameraSyncShift = VideoCameraSyncShift, // VideoCameraSyncShift
                WriteSPSPPSToHeader = WriteSPSPPSToHeader
            };

            // Both dimensions must be present. For example, CameraHResolution 1920 with
            // CameraVResolution null leaves CameraResolution unset, and the pair is mapped to an
            // enum through GetEnumFromResolution.
            if (CameraHResolution != null && CameraVResolution != null)
                setting.CameraResolution = new ralvaTra.Signum.Data.CameraResolutionProperty(ralvaTra.Signum.Data.CameraResolutionProperty.GetEnumFromResolution((int)CameraHResolution, (int)CameraVResolution));

            return setting;
        }
    
        /// <summary>
        /// Public entry point for updating a row from a CameraSetting; it applies the same copy
        /// rules as the constructor, including overwriting CameraGuid.
        /// </summary>
        public void Apply(ralvaTra.Signum.Data.CameraSetting item)
        {
            CopyFrom(item);
        }
    
        /// <summary>
        /// Create a new CfgCameraSetting object.
        /// </summary>
        /// <param name="cameraGuid">Initial value of the CameraGuid property.</param>
        /// <param name="setStatus">Initial value of the SetStatus property.</param>
        /// <param name="cameraKey">Initial value of the CameraKey property.</param>
        /// <param name="protocol">Initial value of the Protocol property.</param>
        /// <param name="cameraIP">Initial value of the CameraIP property.</param>
        /// <param name="cameraStreamString">Initial value of the CameraStreamString property.</param>
        /// <param name="tCPEnabled">Initial value of the TCPEnabled property.</param>
        /// <param name="WriteSPSPPSToHeader">Initial value of the WriteSPSPPSToHeader property.</param>
        public static CfgCameraSetting CreateCfgCameraSetting(global::System.Guid cameraGuid, global::System.Int32 setStatus, global::System.String cameraKey, global::System.String protocol, global::System.String cameraIP, global::System.String cameraStreamString, global::System.Boolean tCPEnabled, global::System.Boolean WriteSPSPPSToHeader)
        {
            // Sets the columns the model requires, passing SetStatus as a raw int. Username,
            // Password, port, bitrate, resolution, quality, OSD name and sync shift stay null.
            CfgCameraSetting cfgCameraSetting = new CfgCameraSetting();
            cfgCameraSetting.CameraGuid = cameraGuid;
            cfgCameraSetting.SetStatus = setStatus;
            cfgCameraSetting.CameraKey = cameraKey;
            cfgCameraSetting.Protocol = protocol;
            cfgCameraSetting.CameraIP = cameraIP;
            cfgCameraSetting.CameraStreamString = cameraStreamString;
            cfgCameraSetting.TCPEnabled = tCPEnabled;
            // The parameter shares the property's name and shadows it, so the right-hand side is
            // the argument, not the property.
            cfgCameraSetting.WriteSPSPPSToHeader = WriteSPSPPSToHeader;
            return cfgCameraSetting;
        }
        #endregion
        #region Primitive Properties
    
        /// <summary>
        /// Entity key of the camera row; its setter skips equal values like the other key setters.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid CameraGuid
        {
            get
            {
                return _CameraGuid;
            }
            set
            {
                if (_CameraGuid != value)
                {
                    ReportPropertyChanging("CameraGuid");
                    _CameraGuid = StructuralObject.SetValidValue(value, "CameraGuid");
                    ReportPropertyChanged("CameraGuid");
                }
            }
        }
        private global::System.Guid _CameraGuid;
    
        /// <summary>
        /// Raw int form of CameraSetStatusEnum, written by CopyFrom and parsed back by
        /// ConvertToInfo.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 SetStatus
        {
            get
            {
                return _SetStatus;
            }
            set
            {
                ReportPropertyChanging("SetStatus");
                _SetStatus = StructuralObject.SetValidValue(value, "SetStatus");
                ReportPropertyChanged("SetStatus");
            }
        }
        private global::System.Int32 _SetStatus;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String CameraKey
        {
            get
            {
                return _CameraKey;
            }
            set
            {
                ReportPropertyChanging("CameraKey");
                _CameraKey = StructuralObject.SetValidValue(value, false, "CameraKey");
                ReportPropertyChanged("CameraKey");
            }
        }
        private global::System.String _CameraKey;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String Protocol
        {
            get
            {
                return _Protocol;
            }
            set
            {
                ReportPropertyChanging("Protocol");
                _Protocol = StructuralObject.SetValidValue(value, false, "Protocol");
                ReportPropertyChanged("Protocol");
            }
        }
        private global::System.String _Protocol;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String Username
        {
            get
            {
                return _Username;
            }
            set
            {
                ReportPropertyChanging("Username");
                _Username = StructuralObject.SetValidValue(value, true, "Username");
                ReportPropertyChanged("Username");
            }
        }
        private global::System.String _Username;
    
        /// <summary>
        /// Nullable password column. An empty value for an admin user is replaced only in the
        /// converted CameraSetting.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String Password
        {
            get
            {
                return _Password;
            }
            set
            {
                ReportPropertyChanging("Password");
                _Password = StructuralObject.SetValidValue(value, true, "Password");
                ReportPropertyChanged("Password");
            }
        }
        private global::System.String _Password;
    
        /// <summary>
        /// Non-nullable address column; the CameraSetting copy maps null to an empty string before
        /// assigning.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String CameraIP
        {
            get
            {
                return _CameraIP;
            }
            set
            {
                ReportPropertyChanging("CameraIP");
                _CameraIP = StructuralObject.SetValidValue(value, false, "CameraIP");
                ReportPropertyChanged("CameraIP");
            }
        }
        private global::System.String _CameraIP;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Int32> CameraPort
        {
            get
            {
                return _CameraPort;
            }
            set
            {
                ReportPropertyChanging("CameraPort");
                _CameraPort = StructuralObject.SetValidValue(value, "CameraPort");
                ReportPropertyChanged("CameraPort");
            }
        }
        private Nullable<global::System.Int32> _CameraPort;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String CameraStreamString
        {
            get
            {
                return _CameraStreamString;
            }
            set
            {
                ReportPropertyChanging("CameraStreamString");
                _CameraStreamString = StructuralObject.SetValidValue(value, false, "CameraStreamString");
                ReportPropertyChanged("CameraStreamString");
            }
        }
        private global::System.String _CameraStreamString;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Int32> CameraVResolution
        {
            get
            {
                return _CameraVResolution;
            }
            set
            {
                ReportPropertyChanging("CameraVResolution");
                _CameraVResolution = StructuralObject.SetValidValue(value, "CameraVResolution");
                ReportPropertyChanged("CameraVResolution");
            }
        }
        private Nullable<global::System.Int32> _CameraVResolution;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Int32> CameraHResolution
        {
            get
            {
                return _CameraHResolution;
            }
            set
            {
                ReportPropertyChanging("CameraHResolution");
                _CameraHResolution = StructuralObject.SetValidValue(value, "CameraHResolution");
                ReportPropertyChanged("CameraHResolution");
            }
        }
        private Nullable<global::System.Int32> _CameraHResolution;
    
        /// <summary>
        /// Nullable text holding the quality number; values that int.TryParse cannot read turn into
        /// a null quality.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String CameraStreamQuality
        {
            get
            {
                return _CameraStreamQuality;
            }
            set
            {
                ReportPropertyChanging("CameraStreamQuality");
                _CameraStreamQuality = StructuralObject.SetValidValue(value, true, "CameraStreamQuality");
                ReportPropertyChanged("CameraStreamQuality");
            }
        }
        private global::System.String _CameraStreamQuality;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Int32> CameraBitrate
        {
            get
            {
                return _CameraBitrate;
            }
            set
            {
                ReportPropertyChanging("CameraBitrate");
                _CameraBitrate = StructuralObject.SetValidValue(value, "CameraBitrate");
                ReportPropertyChanged("CameraBitrate");
            }
        }
        private Nullable<global::System.Int32> _CameraBitrate;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String CameraOSDName
        {
            get
            {
                return _CameraOSDName;
            }
            set
            {
                ReportPropertyChanging("CameraOSDName");
                _CameraOSDName = StructuralObject.SetValidValue(value, true, "CameraOSDName");
                ReportPropertyChanged("CameraOSDName");
            }
        }
        private global::System.String _CameraOSDName;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Boolean TCPEnabled
        {
            get
            {
                return _TCPEnabled;
            }
            set
            {
                ReportPropertyChanging("TCPEnabled");
                _TCPEnabled = StructuralObject.SetValidValue(value, "TCPEnabled");
                ReportPropertyChanged("TCPEnabled");
            }
        }
        private global::System.Boolean _TCPEnabled;

        /// <summary>
        /// Nullable int passed unchanged in both directions of the CameraSetting conversion.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Int32> VideoCameraSyncShift
        {
            get
            {
                return _VideoCameraSyncShift;
            }
            set
            {
                ReportPropertyChanging("VideoCameraSyncShift");
                _VideoCameraSyncShift = StructuralObject.SetValidValue(value, "VideoCameraSyncShift");
                ReportPropertyChanged("VideoCameraSyncShift");
            }
        }
        private Nullable<Int32> _VideoCameraSyncShift;

        /// <summary>
        /// Non-nullable flag; the nullable value from CameraSetting is collapsed to false before it
        /// reaches this setter.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Boolean WriteSPSPPSToHeader
        {
            get
            {
                return _WriteSPSPPSToHeader;
            }
            set
            {
                ReportPropertyChanging("WriteSPSPPSToHeader");
                _WriteSPSPPSToHeader = StructuralObject.SetValidValue(value, "WriteSPSPPSToHeader");
                ReportPropertyChanged("WriteSPSPPSToHeader");
            }
        }
        private global::System.Boolean _WriteSPSPPSToHeader;

        #endregion

    }
    
    #region Entities
    
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [EdmEntityTypeAttribute(NamespaceName="ConfigModel", Name="CfgEventCategory")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public class CfgEventCategory : EntityObject, ralvaTra.Signum.Data.ICfgBase
    {

        /// <summary>
        /// Maps an event category row to the data-layer EventCategory. The id, name and nullable
        /// LastUpdated are passed through as they are. This class has no copy method, so data flows
        /// out of it only through this conversion.
        /// </summary>
        public ralvaTra.Signum.Data.ISettingsInfo ConvertToInfo()
        {
            var category = new ralvaTra.Signum.Data.EventCategory();
            category.CategoryId = EventCategoryId;
            category.Name = Name;
            category.LastUpdated = LastUpdated;
            return category;
        }

        #region Factory Method
    
        /// <summary>
        /// Create a new CfgEventCategory object.
        /// </summary>
        /// <param name="eventCategoryId">Initial value of the EventCategoryId property.</param>
        /// <param name="name">Initial value of the Name property.</param>
        public static CfgEventCategory CreateCfgEventCategory(global::System.Int32 eventCategoryId, global::System.String name)
        {
            // Sets the key and the required name; LastUpdated stays null until it is assigned.
            CfgEventCategory cfgEventCategory = new CfgEventCategory();
            cfgEventCategory.EventCategoryId = eventCategoryId;
            cfgEventCategory.Name = name;
            return cfgEventCategory;
        }
        #endregion
        #region Primitive Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 EventCategoryId
        {
            get
            {
                return _EventCategoryId;
            }
            set
            {
                // The integer key only reports a change when the value differs, so assigning the
                // current id is a no-op.
                if (_EventCategoryId != value)
                {
                    ReportPropertyChanging("EventCategoryId");
                    _EventCategoryId = StructuralObject.SetValidValue(value, "EventCategoryId");
                    ReportPropertyChanged("EventCategoryId");
                }
            }
        }
        private global::System.Int32 _EventCategoryId;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String Name
        {
            // Non-nullable name; SetValidValue with isNullable false rejects null.
            get
            {
                return _Name;
            }
            set
            {
                ReportPropertyChanging("Name");
                _Name = StructuralObject.SetValidValue(value, false, "Name");
                ReportPropertyChanged("Name");
            }
        }
        private global::System.String _Name;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.DateTime> LastUpdated
        {
            // Nullable timestamp passed unchanged into EventCategory.LastUpdated by ConvertToInfo.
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
        private Nullable<global::System.DateTime> _LastUpdated;

        #endregion

    }

    #endregion
    
}
