/*
 * Maps one amplifier input type row of the ConfigModel Entity Framework model: its key, name,
 * bipolar flag, integer ACDC column, resolution, transducer type and physical dimension.
 * ConvertToInfo turns the row into an AmplifierInputType info object and takes the sampling rate
 * from the caller, because the row stores no rate of its own. Each scalar setter runs the same
 * sequence: optional partial hook, ReportPropertyChanging, StructuralObject.SetValidValue,
 * ReportPropertyChanged, then a second hook. This keeps the Entity Framework change tracker and
 * any notification listeners in step with every write.
 */
#pragma warning disable 1591

namespace ralvaTra.Signum.Config.Data
{
    using System;
    using System.CodeDom.Compiler;
    using System.Data.Objects.DataClasses;
    using System.Runtime.Serialization;
    using global::ralvaTra.Signum.Data;
    
    [DataContract(IsReference=true)]
    [Serializable()]
    [EdmEntityTypeAttribute(NamespaceName="ConfigModel", Name="CfgAmplifierInputType")]
    public partial class CfgAmplifierInputType : EntityObject
    {
        #region Convert
        /// <summary>
        /// Copies every stored column into a new AmplifierInputType. The ACDC column feeds
        /// AcdcType. The sampling rate is the argument as given: CfgAmplifierSetupInput passes
        /// either its own override rate or the setup's common rate, so the same type row can report
        /// different rates for different channels.
        /// </summary>
        public AmplifierInputType ConvertToInfo(SamplingRate samplingRate)
        {
            // The info object is newly built on each call, so changing it later does not touch
            // this tracked entity.
            return new AmplifierInputType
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

        }

        #endregion
        #region Factory Method
    
        /// <summary>
        /// Create a new CfgAmplifierInputType object.
        /// </summary>
        /// <param name="amplifierInputTypeId">Initial value of the AmplifierInputTypeId property.</param>
        /// <param name="name">Initial value of the Name property.</param>
        /// <param name="bipolar">Initial value of the Bipolar property.</param>
        /// <param name="aCDC">Initial value of the ACDC property.</param>
        /// <param name="resolution">Initial value of the Resolution property.</param>
        /// <param name="transducerType">Initial value of the TransducerType property.</param>
        /// <param name="physicalDimension">Initial value of the PhysicalDimension property.</param>
        public static CfgAmplifierInputType CreateCfgAmplifierInputType(global::System.Guid amplifierInputTypeId, global::System.String name, global::System.Boolean bipolar, global::System.Int32 aCDC, global::System.Double resolution, global::System.String transducerType, global::System.String physicalDimension)
        {
            // Initial values go through the public setters, so each one is validated and reported
            // to the change tracker as a normal write. A null name, transducer type or physical
            // dimension makes the setter throw here, not at save time.
            return new CfgAmplifierInputType
            {
                AmplifierInputTypeId = amplifierInputTypeId,
                Name = name,
                Bipolar = bipolar,
                ACDC = aCDC,
                Resolution = resolution,
                TransducerType = transducerType,
                PhysicalDimension = physicalDimension,
            };
        }

        #endregion
        #region Primitive Properties
    
        /// <summary>
        /// Entity key of the row; it is non-nullable, and an unset key stays Guid.Empty.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid AmplifierInputTypeId
        {
            get
            {
                return _AmplifierInputTypeId;
            }
            set
            {
                // Assigning the key it already holds returns at once, so no change notification or
                // hook fires for a no-op write.
                if (_AmplifierInputTypeId != value)
                {
                    OnAmplifierInputTypeIdChanging(value);
                    // Raised before the field changes so the tracker can still read the old value;
                    // ReportPropertyChanged after the write completes the pair.
                    ReportPropertyChanging("AmplifierInputTypeId");
                    // For a Guid, SetValidValue has nothing to reject and returns the value as
                    // given.
                    _AmplifierInputTypeId = StructuralObject.SetValidValue(value, "AmplifierInputTypeId");
                    ReportPropertyChanged("AmplifierInputTypeId");
                    OnAmplifierInputTypeIdChanged();
                }
            }
        }
        private global::System.Guid _AmplifierInputTypeId;
        /// <summary>
        /// Partial hooks; if no other part of this partial class implements them, the calls in the
        /// setter do nothing.
        /// </summary>
        partial void OnAmplifierInputTypeIdChanging(global::System.Guid value);
        partial void OnAmplifierInputTypeIdChanged();
    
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
                // Unlike the key, non-key setters have no equality guard, so writing an unchanged
                // value still raises both notifications and both hooks.
                OnNameChanging(value);
                ReportPropertyChanging("Name");
                // The false argument marks the column non-nullable: SetValidValue throws a
                // ConstraintException for null and leaves _Name as it was.
                _Name = StructuralObject.SetValidValue(value, false, "Name");
                ReportPropertyChanged("Name");
                OnNameChanged();
            }
        }
        private global::System.String _Name;
        partial void OnNameChanging(global::System.String value);
        partial void OnNameChanged();
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Boolean Bipolar
        {
            get
            {
                return _Bipolar;
            }
            set
            {
                OnBipolarChanging(value);
                ReportPropertyChanging("Bipolar");
                // Value types such as bool cannot be null, so this call has nothing to reject.
                _Bipolar = StructuralObject.SetValidValue(value, "Bipolar");
                ReportPropertyChanged("Bipolar");
                OnBipolarChanged();
            }
        }
        private global::System.Boolean _Bipolar;
        partial void OnBipolarChanging(global::System.Boolean value);
        partial void OnBipolarChanged();
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 ACDC
        {
            get
            {
                return _ACDC;
            }
            set
            {
                OnACDCChanging(value);
                ReportPropertyChanging("ACDC");
                // ACDC is kept as a plain Int32; ConvertToInfo passes this number on as AcdcType.
                _ACDC = StructuralObject.SetValidValue(value, "ACDC");
                ReportPropertyChanged("ACDC");
                OnACDCChanged();
            }
        }
        private global::System.Int32 _ACDC;
        partial void OnACDCChanging(global::System.Int32 value);
        partial void OnACDCChanged();
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Double Resolution
        {
            get
            {
                return _Resolution;
            }
            set
            {
                OnResolutionChanging(value);
                ReportPropertyChanging("Resolution");
                // Resolution is stored as entered; no range check is made here.
                _Resolution = StructuralObject.SetValidValue(value, "Resolution");
                ReportPropertyChanged("Resolution");
                OnResolutionChanged();
            }
        }
        private global::System.Double _Resolution;
        partial void OnResolutionChanging(global::System.Double value);
        partial void OnResolutionChanged();
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String TransducerType
        {
            get
            {
                return _TransducerType;
            }
            set
            {
                OnTransducerTypeChanging(value);
                ReportPropertyChanging("TransducerType");
                // Null is rejected for the same reason as Name; an empty string is accepted.
                _TransducerType = StructuralObject.SetValidValue(value, false, "TransducerType");
                ReportPropertyChanged("TransducerType");
                OnTransducerTypeChanged();
            }
        }
        private global::System.String _TransducerType;
        partial void OnTransducerTypeChanging(global::System.String value);
        partial void OnTransducerTypeChanged();
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String PhysicalDimension
        {
            get
            {
                return _PhysicalDimension;
            }
            set
            {
                OnPhysicalDimensionChanging(value);
                ReportPropertyChanging("PhysicalDimension");
                // Same non-null rule; ConvertToInfo copies this text unchanged.
                _PhysicalDimension = StructuralObject.SetValidValue(value, false, "PhysicalDimension");
                ReportPropertyChanged("PhysicalDimension");
                OnPhysicalDimensionChanged();
            }
        }
        private global::System.String _PhysicalDimension;
        partial void OnPhysicalDimensionChanging(global::System.String value);
        partial void OnPhysicalDimensionChanged();

        #endregion
    }
}
#pragma warning restore 1591
