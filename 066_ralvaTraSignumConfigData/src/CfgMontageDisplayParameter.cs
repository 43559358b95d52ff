/*
 * Stores one set of montage display settings in an Entity Framework entity keyed by TraceId, and
 * converts it to and from the MontageDisplayParameter settings object. Data comes in through the
 * converting constructor or Initialize, which copy each value through the public property setters.
 * It goes out through ConvertToInfo, which reads the backing fields and builds a new
 * MontageDisplayParameter. CreateDefault and CreateCfgMontageDisplayParameter build entities from
 * fixed or given values. DisplayType and Polarity are enums in the settings object but are stored
 * as Int16 and Int32, so each conversion casts them, and ConvertToInfo turns a stored polarity of
 * 0 into -1. Each setter wraps its write in ReportPropertyChanging and ReportPropertyChanged so
 * the entity's change tracking sees it.
 */
#region Using Directives

using System;
using System.Runtime.Serialization;
using System.Data.Objects.DataClasses;
using ralvaTra.Signum.Data;

using ralvaTra.Signum.Config.Data.Context;

#endregion

namespace ralvaTra.Signum.Config.Data
{
    #region Entities

    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [EdmEntityTypeAttribute(NamespaceName="ConfigModel", Name="CfgMontageDisplayParameter")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public partial class CfgMontageDisplayParameter : EntityObject, ICfgBase, IConvertToCfg
    {

        /// <summary>
        /// Objectifyer
        /// </summary>
        public CfgMontageDisplayParameter()
        {
        }

        /// <summary>
        /// Initialize a new CfgMontageDisplayParameter object.
        /// </summary>
        public CfgMontageDisplayParameter(MontageDisplayParameter montageDisplayParameter, Guid traceId)
        {
            // Each value goes through its property setter, so each assignment raises the
            // change-tracking pair. TraceId comes from the caller, not from the source object. The
            // source must not be null, because its members are read without a check.
            this.TraceId = traceId;
            this.Baseline = montageDisplayParameter.BaseLine;
            this.Deflection = montageDisplayParameter.Deflection;
            // The enum is narrowed to its numeric value in an Int16; ConvertToInfo casts it back
            // to DisplayTypes.DisplayTypeEnum.
            this.DisplayType = (short)montageDisplayParameter.DisplayType;
            this.GraticuleIncrement = montageDisplayParameter.GraticuleIncrement;
            this.GraticuleMax = montageDisplayParameter.GraticuleMax;
            this.GraticuleMin = montageDisplayParameter.GraticuleMin;
            this.NumDecPlaces = montageDisplayParameter.NumDecPlaces;
            // Stored as the enum's numeric value; a Polarity of 0 saved here reads back as -1
            // through ConvertToInfo.
            this.Polarity = (int)montageDisplayParameter.Polarity;
            this.SampleOffset = montageDisplayParameter.SampleOffset;
            this.Sensitivity = montageDisplayParameter.Sensitivity;
            this.ShowUnits = montageDisplayParameter.ShowUnits;
            this.UpdatePeriod = montageDisplayParameter.UpdatePeriod;
        }
        /// <summary>
        /// Helper method to create a new global CfgMontageDisplayParameter.
        /// </summary>
        public CfgMontageDisplayParameter CreateDefault()
        {
            // Only the returned entity gets this new key; the TraceId of the instance that
            // CreateDefault is called on stays as it was.
            Guid cfgMontageDisplayParameterId = System.Guid.NewGuid();
            // Each chained assignment writes the default into this instance's backing field, which
            // skips the setters and raises no change notifications, and also keeps a copy in a
            // local for the factory call. After the method, both this object and the returned one
            // hold the same defaults.
            double sensitivity = this._Sensitivity = 70.0d;
            double deflection = this._Deflection = 100.0d;
            int sampleOffset = this._SampleOffset = 0;
            double baseline = this._Baseline = 0.0d;
            short displayType = this._DisplayType = 1;
            // ConvertToInfo also turns a stored polarity of 0 into -1, so a defaulted entity and a
            // zeroed one convert to the same Polarity.
            int polarity = this._Polarity = -1;
            double graticuleMin = this._GraticuleMin = 0.0d;
            double graticuleMax = this._GraticuleMax = 0.0d;
            double graticuleIncrement = this._GraticuleIncrement = 0.0d;
            bool showUnits = this._ShowUnits = false;
            short numdecplaces = this._NumDecPlaces = 2;
            // The factory builds a separate entity through the property setters. Its arguments
            // must stay in the factory's parameter order: key, sensitivity, deflection, sample
            // offset, baseline, display type, polarity, graticule min, max, increment, show units,
            // decimal places, update period. The last argument also stores 1.0 into this
            // instance's UpdatePeriod field as it is passed.
            return CfgMontageDisplayParameter.CreateCfgMontageDisplayParameter(
                cfgMontageDisplayParameterId,
                sensitivity,
                deflection,
                sampleOffset,
                baseline,
                displayType,
                polarity,
                graticuleMin,
                graticuleMax,
                graticuleIncrement,
                showUnits,
                numdecplaces,
                this._UpdatePeriod = 1.0d);
        }


        /// <summary>
        /// Builds a new settings object from the backing fields alone. TraceId is not passed on, so
        /// the result has no link back to this entity's key.
        /// </summary>
        public ISettingsInfo ConvertToInfo()
        {
            // The MontageDisplayParameter constructor takes its values in a different order from
            // the factory: graticule increment comes before max and min. Polarity is remapped
            // before the cast, so a stored 0 becomes -1, while any other value, for example 1 or
            // -1, passes through unchanged.
            MontageDisplayParameter montageDisplayparameter = new MontageDisplayParameter(
                this._Sensitivity, 
                this._Deflection, 
                this._Baseline, 
                (DisplayTypes.DisplayTypeEnum)this._DisplayType, 
                this._GraticuleIncrement, 
                this._GraticuleMax, 
                this._GraticuleMin, 
                this._NumDecPlaces, 
                (Polarity)(this._Polarity!=0? this._Polarity: -1), 
                this._SampleOffset, 
                this._ShowUnits, 
                this._UpdatePeriod);
            
            // Returned through the ISettingsInfo interface; callers that need the concrete type
            // must cast.
            return montageDisplayparameter;

        }


        /// <summary>
        /// Overwrites the settings values from a settings object but leaves TraceId untouched;
        /// extraInfo is never read.
        /// </summary>
        public void Initialize(ISettingsInfo info, params object[] extraInfo)
        {
            // The is test is false for null and for any other ISettingsInfo type, so such input
            // leaves the entity unchanged and raises no error.
            if (info is MontageDisplayParameter)
            {
                MontageDisplayParameter montageDisplayparameter = info as MontageDisplayParameter;
                Baseline = montageDisplayparameter.BaseLine;
                Deflection = montageDisplayparameter.Deflection;
                GraticuleIncrement = montageDisplayparameter.GraticuleIncrement;
                GraticuleMax = montageDisplayparameter.GraticuleMax;
                GraticuleMin = montageDisplayparameter.GraticuleMin;
                NumDecPlaces = montageDisplayparameter.NumDecPlaces;
                // Unlike ConvertToInfo, this does no remapping: the enum's numeric value is stored
                // as it is, 0 included.
                Polarity = (int)montageDisplayparameter.Polarity;
                SampleOffset = montageDisplayparameter.SampleOffset;
                Sensitivity = montageDisplayparameter.Sensitivity;
                DisplayType = (short)montageDisplayparameter.DisplayType;
                ShowUnits = montageDisplayparameter.ShowUnits;
                UpdatePeriod = montageDisplayparameter.UpdatePeriod;
            }
        }
        #region Factory Method
    	
        /// <summary>
        /// Create a new CfgMontageDisplayParameter object.
        /// </summary>
        /// <param name="traceId">Initial value of the TraceId property.</param>
        /// <param name="sensitivity">Initial value of the Sensitivity property.</param>
        /// <param name="deflection">Initial value of the Deflection property.</param>
        /// <param name="sampleOffset">Initial value of the SampleOffset property.</param>
        /// <param name="baseline">Initial value of the Baseline property.</param>
        /// <param name="displayType">Initial value of the DisplayType property.</param>
        /// <param name="polarity">Initial value of the Polarity property.</param>
        /// <param name="graticuleMin">Initial value of the GraticuleMin property.</param>
        /// <param name="graticuleMax">Initial value of the GraticuleMax property.</param>
        /// <param name="graticuleIncrement">Initial value of the GraticuleIncrement property.</param>
        /// <param name="showUnits">Initial value of the ShowUnits property.</param>
        /// <param name="numDecPlaces">Initial value of the NumDecPlaces property.</param>
        /// <param name="updatePeriod">Initial value of the UpdatePeriod property.</param>

        public static CfgMontageDisplayParameter CreateCfgMontageDisplayParameter(global::System.Guid traceId, global::System.Double sensitivity, global::System.Double deflection, global::System.Int32 sampleOffset, global::System.Double baseline, global::System.Int16 displayType, global::System.Int32 polarity, global::System.Double graticuleMin, global::System.Double graticuleMax, global::System.Double graticuleIncrement, global::System.Boolean showUnits, global::System.Int16 numDecPlaces, global::System.Double updatePeriod)
        {
            // Starts from the parameterless constructor and assigns through the setters, so the
            // new entity raises the same change notifications as any later edit.
            CfgMontageDisplayParameter cfgMontageDisplayParameter = new CfgMontageDisplayParameter();
            cfgMontageDisplayParameter.TraceId = traceId;
            cfgMontageDisplayParameter.Sensitivity = sensitivity;
            cfgMontageDisplayParameter.Deflection = deflection;
            cfgMontageDisplayParameter.SampleOffset = sampleOffset;
            cfgMontageDisplayParameter.Baseline = baseline;
            cfgMontageDisplayParameter.DisplayType = displayType;
            cfgMontageDisplayParameter.Polarity = polarity;
            cfgMontageDisplayParameter.GraticuleMin = graticuleMin;
            cfgMontageDisplayParameter.GraticuleMax = graticuleMax;
            cfgMontageDisplayParameter.GraticuleIncrement = graticuleIncrement;
            cfgMontageDisplayParameter.ShowUnits = showUnits;
            cfgMontageDisplayParameter.NumDecPlaces = numDecPlaces;
            cfgMontageDisplayParameter.UpdatePeriod = updatePeriod;
            return cfgMontageDisplayParameter;
        }

        #endregion

        #region Primitive Properties

        /// <summary>
        /// TraceId is the non-nullable entity key in the ConfigModel mapping; DataMember includes
        /// it in data-contract serialization along with the other properties.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = true, IsNullable = false)]
        [DataMemberAttribute()]
        public global::System.Guid TraceId
        {
            get
            {
                return _TraceId;
            }
            set
            {
                // Only the key setter skips equal values, so assigning the current TraceId again
                // raises no change notifications. Every other setter in this class reports even
                // when the value is unchanged.
                if (_TraceId != value)
                {
                    this.ReportPropertyChanging("TraceId");
                    _TraceId = StructuralObject.SetValidValue(value, "TraceId");
                    this.ReportPropertyChanged("TraceId");
                }
            }
        }
        /// <summary>
        /// Backing field for the key; it holds Guid.Empty until assigned.
        /// </summary>
        private global::System.Guid _TraceId;

        /// <summary>
        /// Sensitivity and the properties after it follow one pattern: announce the change, store
        /// the value through StructuralObject.SetValidValue, then announce that it is done.
        /// CreateDefault writes their fields directly, which skips both announcements.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMemberAttribute()]
        public global::System.Double Sensitivity
        {
            get
            {
                return _Sensitivity;
            }
            set
            {
                this.ReportPropertyChanging("Sensitivity");
                _Sensitivity = StructuralObject.SetValidValue(value, "Sensitivity");
                this.ReportPropertyChanged("Sensitivity");
            }
        }
        private global::System.Double _Sensitivity;

        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMemberAttribute()]
        public global::System.Double Deflection
        {
            get
            {
                return _Deflection;
            }
            set
            {
                this.ReportPropertyChanging("Deflection");
                _Deflection = StructuralObject.SetValidValue(value, "Deflection");
                this.ReportPropertyChanged("Deflection");
            }
        }
        private global::System.Double _Deflection;

        /// <summary>
        /// SampleOffset is stored as an Int32 and copied unchanged in every conversion;
        /// CreateDefault sets it to 0.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMemberAttribute()]
        public global::System.Int32 SampleOffset
        {
            get
            {
                return _SampleOffset;
            }
            set
            {
                this.ReportPropertyChanging("SampleOffset");
                _SampleOffset = StructuralObject.SetValidValue(value, "SampleOffset");
                this.ReportPropertyChanged("SampleOffset");
            }
        }
        private global::System.Int32 _SampleOffset;

        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMemberAttribute()]
        public global::System.Double Baseline
        {
            get
            {
                return _Baseline;
            }
            set
            {
                this.ReportPropertyChanging("Baseline");
                _Baseline = StructuralObject.SetValidValue(value, "Baseline");
                this.ReportPropertyChanged("Baseline");
            }
        }
        private global::System.Double _Baseline;

        /// <summary>
        /// Holds the DisplayTypes.DisplayTypeEnum value narrowed to Int16; CreateDefault uses 1.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMemberAttribute()]
        public global::System.Int16 DisplayType
        {
            get
            {
                return _DisplayType;
            }
            set
            {
                this.ReportPropertyChanging("DisplayType");
                _DisplayType = StructuralObject.SetValidValue(value, "DisplayType");
                this.ReportPropertyChanged("DisplayType");
            }
        }
        private global::System.Int16 _DisplayType;

        /// <summary>
        /// Holds the Polarity enum's numeric value; ConvertToInfo reads 0 here as -1.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMemberAttribute()]
        public global::System.Int32 Polarity
        {
            get
            {
                return _Polarity;
            }
            set
            {
                this.ReportPropertyChanging("Polarity");
                _Polarity = StructuralObject.SetValidValue(value, "Polarity");
                this.ReportPropertyChanged("Polarity");
            }
        }
        private global::System.Int32 _Polarity;

        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMemberAttribute()]
        public global::System.Double GraticuleMin
        {
            get
            {
                return _GraticuleMin;
            }
            set
            {
                this.ReportPropertyChanging("GraticuleMin");
                _GraticuleMin = StructuralObject.SetValidValue(value, "GraticuleMin");
                this.ReportPropertyChanged("GraticuleMin");
            }
        }
        private global::System.Double _GraticuleMin;

        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMemberAttribute()]
        public global::System.Double GraticuleMax
        {
            get
            {
                return _GraticuleMax;
            }
            set
            {
                this.ReportPropertyChanging("GraticuleMax");
                _GraticuleMax = StructuralObject.SetValidValue(value, "GraticuleMax");
                this.ReportPropertyChanged("GraticuleMax");
            }
        }
        private global::System.Double _GraticuleMax;

        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMemberAttribute()]
        public global::System.Double GraticuleIncrement
        {
            get
            {
                return _GraticuleIncrement;
            }
            set
            {
                this.ReportPropertyChanging("GraticuleIncrement");
                _GraticuleIncrement = StructuralObject.SetValidValue(value, "GraticuleIncrement");
                this.ReportPropertyChanged("GraticuleIncrement");
            }
        }
        private global::System.Double _GraticuleIncrement;

        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMemberAttribute()]
        public global::System.Boolean ShowUnits
        {
            get
            {
                return _ShowUnits;
            }
            set
            {
                this.ReportPropertyChanging("ShowUnits");
                _ShowUnits = StructuralObject.SetValidValue(value, "ShowUnits");
                this.ReportPropertyChanged("ShowUnits");
            }
        }
        private global::System.Boolean _ShowUnits;

        /// <summary>
        /// Stored as Int16 and passed as it is to MontageDisplayParameter; CreateDefault sets it to
        /// 2.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMemberAttribute()]
        public global::System.Int16 NumDecPlaces
        {
            get
            {
                return _NumDecPlaces;
            }
            set
            {
                this.ReportPropertyChanging("NumDecPlaces");
                _NumDecPlaces = StructuralObject.SetValidValue(value, "NumDecPlaces");
                this.ReportPropertyChanged("NumDecPlaces");
            }
        }
        private global::System.Int16 _NumDecPlaces;

        /// <summary>
        /// UpdatePeriod is the only value that CreateDefault sets inside the factory's argument
        /// list; its default is 1.0.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMemberAttribute()]
        public global::System.Double UpdatePeriod
        {
            get
            {
                return _UpdatePeriod;
            }
            set
            {
                this.ReportPropertyChanging("UpdatePeriod");
                _UpdatePeriod = StructuralObject.SetValidValue(value, "UpdatePeriod");
                this.ReportPropertyChanged("UpdatePeriod");
            }
        }
        private global::System.Double _UpdatePeriod;

        #endregion
    }

    #endregion
    
}
