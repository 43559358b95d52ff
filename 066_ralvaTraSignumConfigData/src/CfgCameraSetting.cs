/*
 * Maps a camera configuration between the Entity Framework entity and the CameraSetting value used
 * elsewhere in the program. Values come in through the CameraSetting constructor or Apply, which
 * both call the internal CopyFrom. They go out through ConvertToInfo or ConvertToCameraSetting.
 * The second CopyFrom overload copies between two entities. Each property setter wraps the write
 * in ReportPropertyChanging and ReportPropertyChanged so the change tracker sees it, and
 * SetValidValue checks nullability against the mapping attributes. The status is stored as an int
 * and converted to and from CameraSetStatusEnum at these boundaries.
 */
using System;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using ralvaTra.Signum.Data;

namespace ralvaTra.Signum.Config.Data
{
    [Serializable()]
    [DataContract(IsReference = true)]
    [EdmEntityTypeAttribute(NamespaceName = "ConfigModel", Name = "CfgCameraSetting")]
    public class CfgCameraSetting : EntityObject, ICfgBase
    {
        public CfgCameraSetting()
        {
        }

        /// <summary>
        /// Builds a detached entity holding the values of item, including its CameraGuid, so the
        /// entity keeps the same key as the setting it came from.
        /// </summary>
        public CfgCameraSetting(CameraSetting item)
        {
            CopyFrom(item);
        }

        /// <summary>
        /// Copies the same nine values that ConvertToInfo reads, key included. CameraVResolution,
        /// CameraHResolution and CameraStreamQuality are not touched and keep their stored values.
        /// A null CameraKey, Protocol, CameraIP or CameraStreamString in item makes the matching
        /// setter throw, and the fields assigned before it stay overwritten.
        /// </summary>
        internal void CopyFrom(CameraSetting item)
        {
            CameraGuid = item.CameraGuid;
            CameraKey = item.CameraKey;
            Protocol = item.Protocol;
            Username = item.Username;
            Password = item.Password;
            CameraIP = item.CameraIP;
            CameraPort = item.CameraPort;
            CameraStreamString = item.CameraStreamString;
            // Stores the enum's numeric value; ConvertToInfo parses it back into
            // CameraSetStatusEnum.
            SetStatus = (int)item.SetStatus;
        }

        /// <summary>
        /// Copies between two entities. By default the key is left alone, so the target keeps its
        /// identity while taking the other values. With copyGuid set to true, the nine values are
        /// copied exactly.
        /// </summary>
        public void CopyFrom(CfgCameraSetting item, Boolean copyGuid = false)
        {
            if (copyGuid)
            {
                CameraGuid = item.CameraGuid;
            }
            CameraKey = item.CameraKey;
            Protocol = item.Protocol;
            Username = item.Username;
            Password = item.Password;
            CameraIP = item.CameraIP;
            CameraPort = item.CameraPort;
            CameraStreamString = item.CameraStreamString;
            SetStatus = item.SetStatus;
        }

        /// <summary>
        /// ConvertToInfo always builds a CameraSetting, so the as cast returns that same object,
        /// typed for callers that need the concrete class.
        /// </summary>
        public CameraSetting ConvertToCameraSetting()
        {
            return ConvertToInfo() as CameraSetting;
        }

        public ISettingsInfo ConvertToInfo()
        {
            CameraSetStatusEnum resultSetStatus;
            // Round-trips the int through its decimal string. Enum.TryParse accepts the digits of
            // any value that fits the enum's underlying type, whether or not a member has that
            // name, so a stored 3 becomes (CameraSetStatusEnum)3. The default value is used only
            // when parsing fails.
            if (!Enum.TryParse(this.SetStatus.ToString(), out resultSetStatus))
                resultSetStatus = default(CameraSetStatusEnum);
            
            return new CameraSetting
            {
                CameraGuid = this.CameraGuid,
                CameraKey = this.CameraKey,
                Protocol = this.Protocol,
                Username = this.Username,
                Password = this.Password,
                CameraIP = this.CameraIP,
                CameraPort = this.CameraPort,
                CameraStreamString = this.CameraStreamString,
                SetStatus = resultSetStatus
            };

        }

        /// <summary>
        /// Public way to overwrite this entity from a CameraSetting, since the CopyFrom overload
        /// doing the work is internal. Note that this also replaces CameraGuid.
        /// </summary>
        public void Apply(CameraSetting item)
        {
            this.CopyFrom(item);
        }

        /// <summary>
        /// Factory taking only the properties mapped as non-nullable. Username, Password,
        /// CameraPort and the resolution and quality fields stay null.
        /// </summary>
        public static CfgCameraSetting CreateCfgCameraSetting(global::System.Guid cameraGuid, global::System.String cameraKey, global::System.String protocol, global::System.String cameraIP, global::System.String cameraStreamString, global::System.Int32 setStatus)
        {
            CfgCameraSetting cfgCameraSetting = new CfgCameraSetting();
            cfgCameraSetting.CameraGuid = cameraGuid;
            cfgCameraSetting.CameraKey = cameraKey;
            cfgCameraSetting.Protocol = protocol;
            cfgCameraSetting.CameraIP = cameraIP;
            cfgCameraSetting.CameraStreamString = cameraStreamString;
            cfgCameraSetting.SetStatus = setStatus;
            return cfgCameraSetting;
        }

        [EdmScalarProperty(EntityKeyProperty = true, IsNullable = false)]
        [DataMember()]
        public global::System.Guid CameraGuid
        {
            get
            {
                return _CameraGuid;
            }
            set
            {
                // The equality check skips change notification when the key is reassigned with the
                // same value, as CopyFrom does for matching guids. The Entity Framework refuses
                // change reports on the key of an attached, already saved entity.
                if (_CameraGuid != value)
                {
                    ReportPropertyChanging("CameraGuid");
                    _CameraGuid = StructuralObject.SetValidValue(value, "CameraGuid");
                    ReportPropertyChanged("CameraGuid");
                }
            }
        }
        private global::System.Guid _CameraGuid;

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember()]
        public global::System.String CameraKey
        {
            get
            {
                return _CameraKey;
            }
            set
            {
                ReportPropertyChanging("CameraKey");
                // Passing false makes SetValidValue throw on null, matching IsNullable = false.
                // Protocol, CameraIP and CameraStreamString follow the same rule, while Username,
                // Password and CameraStreamQuality pass true and accept null.
                _CameraKey = StructuralObject.SetValidValue(value, false, "CameraKey");
                ReportPropertyChanged("CameraKey");
            }
        }
        private global::System.String _CameraKey;

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember()]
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

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember()]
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

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember()]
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

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember()]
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

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember()]
        public global::System.Nullable<global::System.Int32> CameraPort
        {
            get
            {
                return _CameraPort;
            }
            set
            {
                ReportPropertyChanging("CameraPort");
                // Nullable ints need no null check, so a null port is stored and is carried into
                // CameraSetting unchanged.
                _CameraPort = StructuralObject.SetValidValue(value, "CameraPort");
                ReportPropertyChanged("CameraPort");
            }
        }
        private global::System.Nullable<global::System.Int32> _CameraPort;

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember()]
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

        /// <summary>
        /// Like CameraHResolution and CameraStreamQuality, this changes only through direct
        /// assignment, because no copy or conversion method in this class reads or writes it.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember()]
        public global::System.Nullable<global::System.Int32> CameraVResolution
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
        private global::System.Nullable<global::System.Int32> _CameraVResolution;

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember()]
        public global::System.Nullable<global::System.Int32> CameraHResolution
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
        private global::System.Nullable<global::System.Int32> _CameraHResolution;

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember()]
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

        /// <summary>
        /// Integer form of CameraSetStatusEnum. Any int is accepted here and is interpreted only in
        /// ConvertToInfo.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember()]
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
    }
}
