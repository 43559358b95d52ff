using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows;

using ralvaTra.Patient.Data;
using ralvaTra.Signum.Data.Properties;

namespace ralvaTra.Signum.Data
{
    /// <summary>
    /// DataContract serialization writes the private fields marked DataMember, not the properties.
    /// No constructor runs on deserialization, so constructor defaults do not apply to restored
    /// objects.
    /// </summary>
    [DataContract]
    public class MontageDisplayParameter : SignumDataBase, ISettingsInfo
    {
        #region data members

        [DataMember]
        private double _sensitivity;
        [DataMember]
        private double _deflection;
        [DataMember]
        private int _sampleOffset;
        [DataMember]
        private double _baseLine;
        [DataMember]
        private DisplayTypes.DisplayTypeEnum _displayType;
        [DataMember]
        private Polarity _polarity;
        [DataMember]
        private double _graticuleMin;
        [DataMember]
        private double _graticuleMax;
        [DataMember]
        private double _graticuleIncrement;
        [DataMember]
        private bool _showUnits;
        [DataMember]
        private short _numDecPlaces;
        [DataMember]
        private double _updatePeriod;

        #endregion

        #region constructors

        /// <summary>
        /// Constructs a MontageDisplayParameter class using the provided sensitivity and deflection
        /// and initializes any other values to defaults.
        /// </summary>
        /// <param name="sensitivity">sensitivity to use</param>
        /// <param name="deflection">deflection to use</param>
        public MontageDisplayParameter(double sensitivity, double deflection)
        {
            // Fields are written directly, which skips the equality check and the change
            // notification. The properties below go through their setters.
            _sensitivity = sensitivity;
            _deflection = deflection;

            // Use Trace to force all seriese into the Route Monitor control,
            // which is only supplied with trace type..
            DisplayType = DisplayTypes.DisplayTypeEnum.Trace;

            // The graticule values, SampleOffset, ShowUnits and NumDecPlaces keep their type
            // defaults of zero or false.
            Polarity = Polarity.PositiveDown;
            BaseLine = 0.0;
            UpdatePeriod = 1.0;
        }

        /// <summary>
        /// Constructs a MontageDisplayParameter class using the default values for the
        /// specified SeriesDescription.
        /// </summary>
        /// <param name="description">SeriesDescription from which to get default parameters
        /// </param>
        public MontageDisplayParameter(SeriesDescription description)
        {
            // description must not be null. Deflection is fixed at 100 whatever the description
            // holds.
            _sensitivity = description.DefaultSensitivity;
            _deflection = 100.0;

            // Use Trace to force all series into the Route Monitor control,
            // because that is the only control supplied with trace type.
            DisplayType = DisplayTypes.DisplayTypeEnum.Trace;

            Polarity = description.DefaultPolarity;
            BaseLine = 0.0;
            UpdatePeriod = 1.0;
        }

        /// <summary>
        /// MontageDisplayParameter constructor using specified display parameters.
        /// </summary>
        /// <param name="sensitivity">mV to be rendered by 1 pixel</param>
        /// <param name="deflection">deflection in mm</param>
        /// <param name="baseline">value to render at zero on y axis</param>
        /// <param name="displayType">rendering type, trace or beat</param>
        /// <param name="graticuleIncrement">vertical gap between graticule lines</param>
        /// <param name="graticuleMax">maximum value of y axis</param>
        /// <param name="graticuleMin">minimum value on y axis</param>
        /// <param name="numDecimalPlaces">number of decimal places to display</param>
        /// <param name="polarity">direction of readings</param>
        /// <param name="sampleOffset">shift data left by this number of pixels</param>
        /// <param name="showUnits">whether to show value units or not</param>
        /// <param name="updatePeriod">seconds between update of display</param>
        public MontageDisplayParameter(
            double sensitivity,
            double deflection,
            double baseline,
            DisplayTypes.DisplayTypeEnum displayType,
            double graticuleIncrement,
            double graticuleMax,
            double graticuleMin,
            short numDecimalPlaces,
            Polarity polarity,
            int sampleOffset,
            bool showUnits,
            double updatePeriod)
        {
            // Every field is assigned directly, so building the object raises no change
            // notification.
            _sensitivity = sensitivity;
            _deflection = deflection;
            _baseLine = baseline;
            _displayType = displayType;
            _graticuleIncrement = graticuleIncrement;
            _graticuleMax = graticuleMax;
            _graticuleMin = graticuleMin;
            _numDecPlaces = numDecimalPlaces;
            _polarity = polarity;
            _sampleOffset = sampleOffset;
            _showUnits = showUnits;
            _updatePeriod = updatePeriod;
        }

        #endregion

        /// <summary>
        /// Returns a Clone of this
        /// </summary>
        /// <returns></returns>
        public MontageDisplayParameter Clone()
        {
            // The constructor first sets Trace, PositiveDown, 0.0 and 1.0. The initializer then
            // overwrites them, and a setter notifies only where the copied value differs. UniqueId
            // is not copied.
            var clone = new MontageDisplayParameter(Sensitivity, Deflection)
            {
                DisplayType = DisplayType,
                Polarity = this.Polarity,
                BaseLine = BaseLine,
                GraticuleIncrement = GraticuleIncrement,
                GraticuleMax = GraticuleMax,
                GraticuleMin = GraticuleMin,
                NumDecPlaces = NumDecPlaces,
                SampleOffset = SampleOffset,
                ShowUnits = ShowUnits,
                UpdatePeriod = UpdatePeriod
            };

            clone.SubscribeToChange();

            return clone;
        }

        public string SensitivityUnit
        {
            get
            {
                // Reads the current user configuration on every call. The cast throws if the
                // selected unit is not an AUnit.
                return UserConfiguration.CurrentConfiguration.SelectedSensitivityUnit.UnitString;
            }
        }

        public double SensitivityForUnit
        {
            get
            {
                // Derived value. For example, Sensitivity 0.5 with Multiplier 1000 gives 500. If
                // the user switches units, this value changes without any change notification.
                return Sensitivity*UserConfiguration.CurrentConfiguration.SelectedSensitivityUnit.Multiplier;
            }
            set
            {
                // Inverse of the getter. Setting 500 with Multiplier 1000 stores 0.5 and notifies
                // both properties through Sensitivity.
                Sensitivity = value/UserConfiguration.CurrentConfiguration.SelectedSensitivityUnit.Multiplier;
            }
        }

        #region JSON properties


        /// <summary>
        /// mV to be rendered by 1 pixel.
        /// </summary>
        public double Sensitivity
        {
            get { return _sensitivity; }
            set
            {
                // The comparison is exact, so assigning the same value raises nothing. NaN never
                // equals itself, so assigning NaN always notifies.
                if (_sensitivity == value)
                    return;

                _sensitivity = value;
                _SendPropertyChanged("Sensitivity");
                // SensitivityForUnit is computed from Sensitivity, so bindings to it must be told
                // as well.
                _SendPropertyChanged("SensitivityForUnit");
            }
        }

        /// <summary>
        /// Deflection in mm (how many mm goes for on full range).
        /// </summary>
        public double Deflection
        {
            get { return _deflection; }
            set
            {
                if (_deflection == value)
                    return;

                _deflection = value;
                _SendPropertyChanged("Deflection");
            }
        }

        /// <summary>
        /// Shift data left by this number of pixels.
        /// </summary>
        public int SampleOffset
        {
            get { return _sampleOffset; }
            set
            {
                if (_sampleOffset == value)
                    return;

                _sampleOffset = value;
                _SendPropertyChanged("SampleOffset");
            }
        }

        /// <summary>
        /// Value to render at zero on y axis.
        /// </summary>
        public double BaseLine
        {
            get { return _baseLine; }
            set
            {
                if (_baseLine == value)
                    return;

                _baseLine = value;
                _SendPropertyChanged("BaseLine");
            }
        }

        /// <summary>
        /// Rendering type.
        /// </summary>
        public DisplayTypes.DisplayTypeEnum DisplayType
        {
            get { return _displayType; }
            set
            {
                if (_displayType == value)
                    return;

                _displayType = value;
                _SendPropertyChanged("DisplayType");
            }
        }

        /// <summary>
        /// Polarity, either PositiveUp or PositiveDown.
        /// </summary>
        public Polarity Polarity
        {
            get { return _polarity; }
            set
            {
                if (_polarity == value)
                    return;

                _polarity = value;
                _SendPropertyChanged("Polarity");
            }
        }

        /// <summary>
        /// Minimum baseline of the graticule.
        /// </summary>
        public double GraticuleMin
        {
            get { return _graticuleMin; }
            set
            {
                if (_graticuleMin == value)
                    return;

                _graticuleMin = value;
                _SendPropertyChanged("GraticuleMin");
            }
        }

        /// <summary>
        /// Maximum value for the graticule.
        /// </summary>
        public double GraticuleMax
        {
            get { return _graticuleMax; }
            set
            {
                if (_graticuleMax == value)
                    return;

                _graticuleMax = value;
                _SendPropertyChanged("GraticuleMax");
            }
        }

        /// <summary>
        /// Vertical distance between small grid lines.
        /// </summary>
        public double GraticuleIncrement
        {
            get { return _graticuleIncrement; }
            set
            {
                if (_graticuleIncrement == value)
                    return;

                _graticuleIncrement = value;
                _SendPropertyChanged("GraticuleIncrement");
            }
        }

        /// <summary>
        /// ShowUnits bool
        /// </summary>
        public bool ShowUnits
        {
            get { return _showUnits; }
            set
            {
                if (_showUnits == value)
                    return;

                _showUnits = value;
                _SendPropertyChanged("ShowUnits");
            }
        }

        /// <summary>
        /// Number of decimal points.
        /// </summary>
        public short NumDecPlaces
        {
            get { return _numDecPlaces; }
            set
            {
                if (_numDecPlaces==value)
                    return;

                _numDecPlaces = value;
                _SendPropertyChanged("NumDecPlaces");
            }
        }

        /// <summary>
        /// Period (in s) in which to update the display.
        /// </summary>
        public double UpdatePeriod
        {
            get { return _updatePeriod; }
            set
            {
                if (_updatePeriod == value)
                    return;

                _updatePeriod = value;
                _SendPropertyChanged("UpdatePeriod");
            }
        }

        public Guid InfoType
        {
            get { return InfoTypes.MontageDisplayParameterInfo; }
        }

        /// <summary>
        /// Not a DataMember, so it is not serialized. It is also ignored by Equals and Clone.
        /// </summary>
        public string UniqueId { get; set; }

        #endregion

        #region INamedInfo Members

        public string Name
        {
            get { return "MontageDisplayParameter"; }
        }

        #endregion

        public override void SubscribeToChange()
        {
            
        }

        #region IPreApply Members

        public void PreApply()
        {

        }

        #endregion

        
        
        /// <summary>
        /// The GetType check means an instance of a subclass never equals an instance of this
        /// class.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((MontageDisplayParameter) obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        
        #region Properties

        protected bool Equals(MontageDisplayParameter other)
        {
            // Doubles match within an absolute 0.0001. For example, 1.00005 equals 1.0. This
            // tolerance is not transitive. Integers, enums and bools must match exactly.
            return Math.Abs(_sensitivity - other._sensitivity) < 0.0001  && Math.Abs(_deflection - other._deflection) < 0.0001 && _sampleOffset == other._sampleOffset && Math.Abs(_baseLine - other._baseLine) < 0.0001 && _displayType == other._displayType && _polarity == other._polarity && Math.Abs(_graticuleMin - other._graticuleMin) < 0.0001 && Math.Abs(_graticuleMax - other._graticuleMax) < 0.0001 && Math.Abs(_graticuleIncrement - other._graticuleIncrement) < 0.0001 && _showUnits == other._showUnits && _numDecPlaces == other._numDecPlaces && Math.Abs(_updatePeriod - other._updatePeriod) < 0.0001;
        }

        #endregion
    }
}
