/*
 * Holds one trace's montage display settings as an Entity Framework entity keyed by TraceId, and
 * converts them to and from the MontageDisplayParameter settings object. Values come in through
 * the copying constructor, Initialize or the static factory methods, and go out through
 * ConvertToInfo, which rebuilds a MontageDisplayParameter from the backing fields. Each property
 * setter wraps its assignment in ReportPropertyChanging and ReportPropertyChanged so the entity's
 * change tracking sees the edit; only the key setter skips this when the value is unchanged.
 * DisplayType and Polarity are stored as plain short and int numbers and are cast back to their
 * enums on the way out.
 */
using System;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using ralvaTra.Signum.Data;

namespace ralvaTra.Signum.Config.Data
{
    /// <summary>
    /// The serializable, EF entity and data contract attributes let the same type be persisted and
    /// sent over the wire; IsReference = true makes DataContractSerializer write a shared instance
    /// once and refer back to it instead of duplicating it.
    /// </summary>
    [Serializable]
    [EdmEntityType(NamespaceName = "ConfigModel", Name = "CfgMontageDisplayParameter")]
	[DataContract(IsReference = true)]
    public class CfgMontageDisplayParameter : EntityObject, ICfgBase, IConvertToCfg
    {
        /// <summary>
        /// Entity key for the record. The setter compares first, so assigning the current value
        /// raises no change notifications, whereas the other properties report a change on every
        /// assignment, even of an equal value.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = true, IsNullable = false)]
		[DataMember]
        public System.Guid TraceId
        {
            get
            {
                return _TraceId;
            }
            set
            {
                if (_TraceId != value)
                {
                    // Changing must come before the assignment and Changed after it, so the
                    // tracker can see the old value before it is replaced.
                    ReportPropertyChanging("TraceId");
                    _TraceId = StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("TraceId");
                }
            }
        }
        private global::System.Guid _TraceId;
    
        /// <summary>
        /// Non-nullable double; both default factories start it at 70.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
		[DataMember]
        public double Sensitivity
        {
            get
            {
                return _Sensitivity;
            }
            set
            {
                ReportPropertyChanging("Sensitivity");
                _Sensitivity = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("Sensitivity");
            }
        }
        private double _Sensitivity;
    
        /// <summary>
        /// Non-nullable double; both default factories start it at 100.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
		[DataMember]
        public double Deflection
        {
            get
            {
                return _Deflection;
            }
            set
            {
                ReportPropertyChanging("Deflection");
                _Deflection = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("Deflection");
            }
        }
        private double _Deflection;
    
        /// <summary>
        /// Non-nullable int; both default factories start it at 0.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
		[DataMember]
        public int SampleOffset
        {
            get
            {
                return _SampleOffset;
            }
            set
            {
                ReportPropertyChanging("SampleOffset");
                _SampleOffset = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("SampleOffset");
            }
        }
        private int _SampleOffset;
    
        /// <summary>
        /// Copied from MontageDisplayParameter.BaseLine; both default factories start it at 0.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
		[DataMember]
        public double Baseline
        {
            get
            {
                return _Baseline;
            }
            set
            {
                ReportPropertyChanging("Baseline");
                _Baseline = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("Baseline");
            }
        }
        private double _Baseline;
    
        /// <summary>
        /// Holds DisplayTypeEnum as a short: the copying constructor and Initialize cast the enum
        /// down to this number, and ConvertToInfo casts it back, so the column stores the enum's
        /// underlying value.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
		[DataMember]
        public short DisplayType
        {
            get
            {
                return _DisplayType;
            }
            set
            {
                ReportPropertyChanging("DisplayType");
                _DisplayType = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("DisplayType");
            }
        }
        private short _DisplayType;
    
        /// <summary>
        /// Holds the Polarity enum as an int. ConvertToInfo reads 0 as Polarity.Negative, so an
        /// entity built by the parameterless constructor, whose field is still 0, converts to
        /// Negative.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
		[DataMember]
        public int Polarity
        {
            get
            {
                return _Polarity;
            }
            set
            {
                ReportPropertyChanging("Polarity");
                _Polarity = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("Polarity");
            }
        }
        private int _Polarity;
    
        /// <summary>
        /// GraticuleMin, GraticuleMax and GraticuleIncrement all start at 0 in both default
        /// factories.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
		[DataMember]
        public double GraticuleMin
        {
            get
            {
                return _GraticuleMin;
            }
            set
            {
                ReportPropertyChanging("GraticuleMin");
                _GraticuleMin = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("GraticuleMin");
            }
        }
        private double _GraticuleMin;
    
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
		[DataMember]
        public double GraticuleMax
        {
            get
            {
                return _GraticuleMax;
            }
            set
            {
                ReportPropertyChanging("GraticuleMax");
                _GraticuleMax = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("GraticuleMax");
            }
        }
        private double _GraticuleMax;
    
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
		[DataMember]
        public double GraticuleIncrement
        {
            get
            {
                return _GraticuleIncrement;
            }
            set
            {
                ReportPropertyChanging("GraticuleIncrement");
                _GraticuleIncrement = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("GraticuleIncrement");
            }
        }
        private double _GraticuleIncrement;
    
        /// <summary>
        /// Both default factories start it at false.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
		[DataMember]
        public bool ShowUnits
        {
            get
            {
                return _ShowUnits;
            }
            set
            {
                ReportPropertyChanging("ShowUnits");
                _ShowUnits = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("ShowUnits");
            }
        }
        private bool _ShowUnits;
    
        /// <summary>
        /// Short column; both default factories start it at 2.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
		[DataMember]
        public short NumDecPlaces
        {
            get
            {
                return _NumDecPlaces;
            }
            set
            {
                ReportPropertyChanging("NumDecPlaces");
                _NumDecPlaces = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("NumDecPlaces");
            }
        }
        private short _NumDecPlaces;
    
        /// <summary>
        /// Both default factories start it at 1.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
		[DataMember]
        public double UpdatePeriod
        {
            get
            {
                return _UpdatePeriod;
            }
            set
            {
                ReportPropertyChanging("UpdatePeriod");
                _UpdatePeriod = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("UpdatePeriod");
            }
        }
        private double _UpdatePeriod;

        /// <summary>
        /// Parameterless constructor for Entity Framework and the serializers; every field stays at
        /// its type default, including an empty TraceId.
        /// </summary>
        public CfgMontageDisplayParameter()
        {
        }

        /// <summary>
        /// Copies every display value from a MontageDisplayParameter and attaches the given trace
        /// key. The argument must not be null, because its members are read directly. Because the
        /// values go through the property setters, each one raises change notifications.
        /// </summary>
        public CfgMontageDisplayParameter(MontageDisplayParameter montageDisplayParameter, Guid traceId)
        {
            TraceId = traceId;
            Baseline = montageDisplayParameter.BaseLine;
            Deflection = montageDisplayParameter.Deflection;
            // The enums are narrowed to the numeric column types with casts.
            DisplayType = (short)montageDisplayParameter.DisplayType;
            GraticuleIncrement = montageDisplayParameter.GraticuleIncrement;
            GraticuleMax = montageDisplayParameter.GraticuleMax;
            GraticuleMin = montageDisplayParameter.GraticuleMin;
            NumDecPlaces = montageDisplayParameter.NumDecPlaces;
            Polarity = (int)montageDisplayParameter.Polarity;
            SampleOffset = montageDisplayParameter.SampleOffset;
            Sensitivity = montageDisplayParameter.Sensitivity;
            ShowUnits = montageDisplayParameter.ShowUnits;
            UpdatePeriod = montageDisplayParameter.UpdatePeriod;
        }

        #region Extra Methods

        /// <summary>
        /// Writes the default values straight into this instance's backing fields, bypassing the
        /// setters so no change notifications are raised. It also returns a separate new instance
        /// built by CreateCfgMontageDisplayParameter with the same values. The fresh Guid goes only
        /// to the returned object, and this instance keeps its TraceId. Each chained assignment
        /// both stores the default in a field and captures it in a local for the factory call.
        /// </summary>
        public CfgMontageDisplayParameter CreateDefault()
        {
            var traceId = Guid.NewGuid();
            var sensitivity = this._Sensitivity = 70d;
            var deflection = this._Deflection = 100d;
            var sampleOffset = this._SampleOffset = 0;
            var baseline = this._Baseline = 0d;
            var displayType = this._DisplayType = (short)ralvaTra.Signum.Data.DisplayTypes.DisplayTypeEnum.Lead;
            var polarity = this._Polarity = (int)ralvaTra.Signum.Data.Polarity.Negative;
            var graticuleMin = this._GraticuleMin = 0d;
            var graticuleMax = this._GraticuleMax = 0d;
            var graticuleInc = this._GraticuleIncrement = 0d;
            var showUnits = this._ShowUnits = false;
            var numDecPlaces = this._NumDecPlaces = 2;
            var updatePeriod = this._UpdatePeriod = 1d;
            return CreateCfgMontageDisplayParameter(
                traceId,
                sensitivity,
                deflection,
                sampleOffset,
                baseline,
                displayType,
                polarity,
                graticuleMin,
                graticuleMax,
                graticuleInc,
                showUnits,
                numDecPlaces,
                updatePeriod);
        }

        /// <summary>
        /// Static counterpart of CreateDefault with the same default values and a new Guid key. It
        /// alters no existing instance and sets the values through the property setters of the new
        /// object.
        /// </summary>
        public static CfgMontageDisplayParameter CreateDefaultForReveiwApi()
        {
            return new CfgMontageDisplayParameter
            {
                TraceId = Guid.NewGuid() ,
                Sensitivity = 70d,
                Deflection = 100d,
                SampleOffset = 0,
                Baseline = 0d,
                DisplayType = (short)ralvaTra.Signum.Data.DisplayTypes.DisplayTypeEnum.Lead,
                Polarity = (int)ralvaTra.Signum.Data.Polarity.Negative,
                GraticuleMin = 0d,
                GraticuleMax = 0d,
                GraticuleIncrement = 0d,
                ShowUnits = false,
                NumDecPlaces = 2,
                UpdatePeriod = 1d,
            };
        }


        /// <summary>
        /// Rebuilds the settings object from the backing fields rather than the properties, in the
        /// argument order the MontageDisplayParameter constructor takes, which differs from the
        /// property order here. TraceId is not passed on, so the result carries no key.
        /// </summary>
        public ISettingsInfo ConvertToInfo()
        {
            return new MontageDisplayParameter(
                _Sensitivity, 
                _Deflection, 
                _Baseline, 
                (ralvaTra.Signum.Data.DisplayTypes.DisplayTypeEnum) _DisplayType,
                _GraticuleIncrement, 
                _GraticuleMax, 
                _GraticuleMin, 
                _NumDecPlaces, 
                _Polarity == 0 ? ralvaTra.Signum.Data.Polarity.Negative : (ralvaTra.Signum.Data.Polarity)_Polarity, 
                _SampleOffset, 
                _ShowUnits, 
                _UpdatePeriod
            );
        }

        /// <summary>
        /// Overwrites the display values from info when it is a MontageDisplayParameter; for any
        /// other type, or for null, the is test fails and nothing changes. TraceId is left as it
        /// was, so the entity keeps its key, and extraInfo is never read.
        /// </summary>
        public void Initialize(ISettingsInfo info, params object[] extraInfo)
        {
            if (info is MontageDisplayParameter)
            {
                var montageDisplayParameter = info as MontageDisplayParameter;
                Baseline = montageDisplayParameter.BaseLine;
                Deflection = montageDisplayParameter.Deflection;
                GraticuleIncrement = montageDisplayParameter.GraticuleIncrement;
                GraticuleMax = montageDisplayParameter.GraticuleMax;
                GraticuleMin = montageDisplayParameter.GraticuleMin;
                NumDecPlaces = montageDisplayParameter.NumDecPlaces;
                // The enums go back to their stored numeric forms with the same casts as the
                // copying constructor.
                Polarity = (int)montageDisplayParameter.Polarity;
                SampleOffset = montageDisplayParameter.SampleOffset;
                Sensitivity = montageDisplayParameter.Sensitivity;
                DisplayType = (short)montageDisplayParameter.DisplayType;
                ShowUnits = montageDisplayParameter.ShowUnits;
                UpdatePeriod = montageDisplayParameter.UpdatePeriod;
            }
        }

        #endregion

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
        public static CfgMontageDisplayParameter CreateCfgMontageDisplayParameter(global::System.Guid traceId, double sensitivity, double deflection, int sampleOffset, double baseline, short displayType, int polarity, double graticuleMin, double graticuleMax, double graticuleIncrement, bool showUnits, short numDecPlaces, double updatePeriod)
        {
            // Sets every property through its setter, so, unlike the field writes in
            // CreateDefault, each assignment raises change notifications on the new object.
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
    }
}
