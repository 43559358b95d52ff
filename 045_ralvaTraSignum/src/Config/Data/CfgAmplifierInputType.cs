/*
 * Stores an input type as an Entity Framework entity and maps it to and from the
 * AmplifierInputType settings object. The row carries no sampling rate. ConvertToInfo takes the
 * rate from its caller, which in the amplifier conversion is the amplifier's common rate. Each
 * call produces a new settings object.
 */
namespace ralvaTra.Signum.Config.Data
{
    using System;
    using System.Data.Objects.DataClasses;
    using System.Runtime.Serialization;
    using ralvaTra.Signum.Data;

    [Serializable()]
    [DataContract(IsReference=true)]
    [EdmEntityType(NamespaceName="ConfigModel", Name="CfgAmplifierInputType")]
    public class CfgAmplifierInputType : EntityObject
    {
        /// <summary>
        /// Entity key; reassigning the current id raises no change notifications.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty=true, IsNullable=false)]
        [DataMember()]
        public System.Guid AmplifierInputTypeId
        {
            get
            {
                return _AmplifierInputTypeId;
            }
            set
            {
                if (_AmplifierInputTypeId != value)
                {
                    this.ReportPropertyChanging("AmplifierInputTypeId");
                    _AmplifierInputTypeId = StructuralObject.SetValidValue(value, "AmplifierInputTypeId");
                    this.ReportPropertyChanged("AmplifierInputTypeId");
                }
            }
        }
        private System.Guid _AmplifierInputTypeId;
    
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public string Name
        {
            get
            {
                return _Name;
            }
            set
            {
                this.ReportPropertyChanging("Name");
                // Name, TransducerType and PhysicalDimension are passed to SetValidValue as
                // non-nullable, so a null value coming from CopyFrom or the factory is rejected.
                _Name = StructuralObject.SetValidValue(value, false, "Name");
                this.ReportPropertyChanged("Name");
            }
        }
        private string _Name;
    
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public bool Bipolar
        {
            get
            {
                return _Bipolar;
            }
            set
            {
                this.ReportPropertyChanging("Bipolar");
                _Bipolar = StructuralObject.SetValidValue(value, "Bipolar");
                this.ReportPropertyChanged("Bipolar");
            }
        }
        private bool _Bipolar;
    
        /// <summary>
        /// The settings object calls this same value AcdcType, and both mapping methods translate
        /// between the two names.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public int ACDC
        {
            get
            {
                return _ACDC;
            }
            set
            {
                this.ReportPropertyChanging("ACDC");
                _ACDC = StructuralObject.SetValidValue(value, "ACDC");
                this.ReportPropertyChanged("ACDC");
            }
        }
        private int _ACDC;
    
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public double Resolution
        {
            get
            {
                return _Resolution;
            }
            set
            {
                this.ReportPropertyChanging("Resolution");
                _Resolution = StructuralObject.SetValidValue(value, "Resolution");
                this.ReportPropertyChanged("Resolution");
            }
        }
        private double _Resolution;
    
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public string TransducerType
        {
            get
            {
                return _TransducerType;
            }
            set
            {
                this.ReportPropertyChanging("TransducerType");
                _TransducerType = StructuralObject.SetValidValue(value, false, "TransducerType");
                this.ReportPropertyChanged("TransducerType");
            }
        }
        private string _TransducerType;
    
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public string PhysicalDimension
        {
            get
            {
                return _PhysicalDimension;
            }
            set
            {
                this.ReportPropertyChanging("PhysicalDimension");
                _PhysicalDimension = StructuralObject.SetValidValue(value, false, "PhysicalDimension");
                this.ReportPropertyChanged("PhysicalDimension");
            }
        }
        private string _PhysicalDimension;

        // ReSharper disable once UnusedMember.Global
        public CfgAmplifierInputType()
        {
        }

        // ReSharper disable once UnusedMember.Global
        public CfgAmplifierInputType(AmplifierInputType inputType)
        {
            // Runs the same copy as CopyFrom, so each non-nullable string must be present in
            // inputType.
            CopyFrom(inputType);
        }

        /// <summary>
        /// Copies every stored field from a settings type, including the key. There is no sampling
        /// rate to copy, because the row does not store one.
        /// </summary>
        public void CopyFrom(AmplifierInputType inputType)
        {
            AmplifierInputTypeId = inputType.AmplifierInputTypeId;
            Name = inputType.Name;
            Bipolar = inputType.Bipolar;
            ACDC = inputType.AcdcType;
            Resolution = inputType.Resolution;
            TransducerType = inputType.TransducerType;
            PhysicalDimension = inputType.PhysicalDimension;
        }

        /// <summary>
        /// Returns a new settings type filled from this row plus the given rate. The caller decides
        /// the rate, so converting the same row for two amplifiers can yield two different rates.
        /// </summary>
        public AmplifierInputType ConvertToInfo(SamplingRate samplingRate)
        {
            var info = new AmplifierInputType
            {
                AcdcType = ACDC,
                AmplifierInputTypeId = AmplifierInputTypeId,
                Bipolar = Bipolar,
                Name = Name,
                PhysicalDimension = PhysicalDimension,
                Resolution = Resolution,
                TransducerType = TransducerType,
                SamplingRate = samplingRate
            };
            return info;
        }

        // ReSharper disable once UnusedMember.Global
        public static CfgAmplifierInputType CreateCfgAmplifierInputType(global::System.Guid amplifierInputTypeId, global::System.String name, global::System.Boolean bipolar, global::System.Int32 aCDC, global::System.Double resolution, global::System.String transducerType, global::System.String physicalDimension)
        {
            // Sets every column; all of them are declared non-nullable.
            CfgAmplifierInputType cfgAmplifierInputType = new CfgAmplifierInputType();
            cfgAmplifierInputType.AmplifierInputTypeId = amplifierInputTypeId;
            cfgAmplifierInputType.Name = name;
            cfgAmplifierInputType.Bipolar = bipolar;
            cfgAmplifierInputType.ACDC = aCDC;
            cfgAmplifierInputType.Resolution = resolution;
            cfgAmplifierInputType.TransducerType = transducerType;
            cfgAmplifierInputType.PhysicalDimension = physicalDimension;
            return cfgAmplifierInputType;
        }
    }
}
