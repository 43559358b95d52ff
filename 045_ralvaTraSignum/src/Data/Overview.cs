/*
 * Serializable settings for one overview display: its transformation, montage, filters, value
 * range, scaling mode, display order and numerical readout. Some setters raise property change
 * notifications. SetMinValue and SetMaxValue change the range without raising any. Equals compares
 * every setting, while GetHashCode uses only OverviewId, so equal overviews always share a hash.
 * BlockSize falls back to the transformation's block size and then to 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using ralvaTra.Patient.Data;
using Toolbox.Utils;
using ralvaTra.Patient.Extensions;

namespace ralvaTra.Signum.Data
{
    [DataContract]
    public class Overview 
        : SignumDataBase, ISettingsInfo
    {
        /// <summary>Deep copy (SignumDataBase.Clone) typed as Overview.</summary>
        public new Overview Clone() { return (Overview)base.Clone(); }

        /// <summary>
        /// The aliases share values with earlier members: Linear is None, Sqrt is SquareRoot, and
        /// both Log and Db are Logarithmic. So Log == Db, and ToString on such a value may give
        /// either name.
        /// </summary>
        public enum DisplayScalingMode
        { 
            None,
            SquareRoot,
            Logarithmic,
            // The y-axis scalings the Signum view models' trend items offer.
            FIXED,
            CONTINUOUS,
            ZOOM_SCALE,
            // The names the Signum controls' spectra and asymmetry use (Db is the same log scaling).
            Linear = None,
            Sqrt = SquareRoot,
            Log = Logarithmic,
            Db = Logarithmic
        };
        private Dictionary<string, double> _extraParameters;
        private double _minValue;
        private double _maxValue;
        private int _displayOrder;
        private Transformation _transformation;

        /// <summary>
        /// With EmitDefaultValue false, a false flag is not written, and a missing member reads
        /// back as false.
        /// </summary>
        [DataMember(IsRequired=false,EmitDefaultValue=false)]
        private bool _displayNumerical;
        private double _blockSize;

        public override string ToString()
        {
            return "Overview: " + OverviewId.ToString();
        }

        private DisplayScalingMode _scalingMode = DisplayScalingMode.Logarithmic;

        /// <summary>
        /// Only a displayNumerical of exactly 1 turns the numerical display on; null, 0 or any
        /// other value leaves it off. Parameters is not set here and stays null.
        /// </summary>
        public Overview(Guid overviewId, Guid overviewSetupId, Transformation transformation, Montage montage, double viewPortion, double lowpass, double highpass, int order, int? displayNumerical = 0, string numericalDisplayColor = "")
        {
            _extraParameters             = new Dictionary<string, double>();

            OverviewId = overviewId;
            OverviewSetupId = overviewSetupId;
            Transformation = transformation;
            Montage = montage;
            ViewPortion = viewPortion;
            LowPass = lowpass;
            HighPass = highpass;
            DisplayOrder = order;
            DisplayNumerical = displayNumerical == 1;
            NumericalDisplayColor = numericalDisplayColor;
        }

        /// <summary>
        /// Compares type, ids, order, scaling, flags, filter values, range, block size, color,
        /// transformation, montage and both parameter dictionaries. BlockSize is compared through
        /// its getter, so an unset block size equals an explicit one of the same fallback value.
        /// </summary>
        public override bool Equals(object obj)
        {
            var overview = obj as Overview;
            if (overview == null)
            {
                return false;
            }
            if (ReferenceEquals(this, overview))
            {
                return true;
            }
            if (this.GetType() != overview.GetType())
            {
                return false;
            }
            if (OverviewId != overview.OverviewId ||
                OverviewSetupId != overview.OverviewSetupId ||
                DisplayOrder != overview.DisplayOrder ||
                ScalingMode != overview.ScalingMode)
            {
                return false;
            }

            if (DisplayNumerical != overview.DisplayNumerical ||
                NotchFilterOnTrend != overview.NotchFilterOnTrend)
            {
                return false;
            }

            if (!Tools.IsEqualHelper(LowPass, overview.LowPass) ||
                !Tools.IsEqualHelper(HighPass, overview.HighPass) ||
                !Tools.IsEqualHelper(NotchFrequencyOnTrend, overview.NotchFrequencyOnTrend) ||
                !Tools.IsEqualHelper(NumericalDisplayColor, overview.NumericalDisplayColor) ||
                !Tools.IsEqualHelper(ViewPortion, overview.ViewPortion) ||
                !Tools.IsEqualHelper(BlockSize, overview.BlockSize) ||
                !Tools.IsEqualHelper(MaxValue, overview.MaxValue) ||
                !Tools.IsEqualHelper(MinValue, overview.MinValue))
            {
                return false;
            }
            if (!Tools.IsEqualHelper(Transformation, overview.Transformation) ||
                !Tools.IsEqualHelper(Montage, overview.Montage))
            {
                return false;
            } 
            if (!_IsEqualParams(_extraParameters, overview._extraParameters) ||
                !_IsEqualParams(Parameters, overview.Parameters))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Two null dictionaries are equal; one null, or different counts, are not. Entries are
        /// compared position by position, so {a:1,b:2} against {b:2,a:1} counts as different if the
        /// dictionaries enumerate in different orders.
        /// </summary>
        private bool _IsEqualParams(Dictionary<string, double> D, Dictionary<string, double> otherD)
        {
            if (D == null && otherD == null)
            {
                return true;
            }
            // The count check is reached only when both dictionaries are non-null, since both
            // being null returned above.
            if ((D == null && otherD != null) ||
                (D != null && otherD == null) ||
                D.Count != otherD.Count)
            {
                return false;
            }
            for (int i = 0; i < D.Count; i++)
            {
                KeyValuePair<string, double> elem = D.ElementAt(i);
                KeyValuePair<string, double> otherElem = otherD.ElementAt(i);
                string key = elem.Key;
                string otherKey = otherElem.Key;
                double val = elem.Value;
                double otherVal = otherElem.Value;
                if (!Tools.IsEqualHelper(key, otherKey) ||
                    !Tools.IsEqualHelper(val, otherVal))
                {
                    return false;
                }
            }

            return true;
        }


        /// <summary>
        /// Hashes only OverviewId, which Equals requires to match, so the hash stays consistent
        /// with equality.
        /// </summary>
        public override int GetHashCode()
        {
            return OverviewId.GetHashCode();
        }

        public string Name
        {
            get
            {
                return Transformation.Name;
            }
        }

        public void PreApply()
        {
        }

        public Guid InfoType
        {
            get { return InfoTypes.OverviewInfo; }
        }

        public string UniqueId
        {
            get { return OverviewId.ToString(); }
        }

        public object DataContext { get; set; }

        [DataMember]
        public Guid OverviewId { get; set; }

        [DataMember]
        public Guid OverviewSetupId { get; set; }

        [DataMember]
        public Transformation Transformation
        {
            get
            {
                return _transformation;
            }
            set
            {
                // Notifies only when the new value differs by !=. Name and
                // CanEditTransFormationMontage are announced as well because both are derived from
                // the transformation.
                if (_transformation != value)
                {
                    _transformation = value;
                    _SendPropertyChanged("Transformation");
                    _SendPropertyChanged("Name");
                    _SendPropertyChanged("CanEditTransFormationMontage");
                }
            }
        }

        // SETTINGS
        [DataMember]
        public Montage Montage { get; set; }

        [DataMember]
        public double ViewPortion { get; set; }

        [DataMember]
        public double MaxValue
        { 
            get 
            {
                return _maxValue;
            }
            set
            {
                _maxValue = value;
                _SendPropertyChanged("MaxValue");
            }
        }
        /// <summary>
        /// Sets the maximum without a change notification, unlike the MaxValue setter.
        /// </summary>
        public void SetMaxValue(double p)
        {
            _maxValue = p;
        }

        [DataMember]
        public double MinValue 
        {
            get
            {
                return _minValue;
            }
            set
            {
                _minValue = value;
                _SendPropertyChanged("MinValue");
            }
        }
        /// <summary>
        /// Sets the minimum without a change notification, unlike the MinValue setter.
        /// </summary>
        public void SetMinValue(double p)
        {
            _minValue = p;
        }

        [DataMember]
        public DisplayScalingMode ScalingMode
        {
            get
            {
                return _scalingMode;
            }
            set
            {
                _scalingMode = value;
                _SendPropertyChanged("ScalingMode");
            }
        }
        [DataMember]
        public double LowPass { get; set; }
        [DataMember]
        public double HighPass { get; set; }
        [DataMember]
        public bool NotchFilterOnTrend { get; set; }
        [DataMember]
        public double NotchFrequencyOnTrend { get; set; }
        [DataMember]
        public Dictionary<string, double> ExtraParameters
        {
            get
            {
                return _extraParameters;
            }
            set
            {
                _extraParameters = value;
            }
        }

        [DataMember]
        public int DisplayOrder
        {
            get
            {
                return _displayOrder;
            }
            set
            {
                _displayOrder = value;
            }
        }

        /// <summary>
        /// Not a data member itself; it is persisted through the _displayNumerical field.
        /// </summary>
        public bool DisplayNumerical
        {
            get
            {
                return _displayNumerical;
            }
            set
            {
                _displayNumerical = value;
                _SendPropertyChanged("DisplayNumerical");
            }
        }

        [DataMember(IsRequired = false,EmitDefaultValue = false)]
        public string NumericalDisplayColor { get; set; } 
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public Dictionary<string,double> Parameters { get; set; }
        /// <summary>
        /// An explicit positive value wins; otherwise the transformation's positive block size is
        /// used, and otherwise 1. With the field at 0 and a transformation block size of 2 the
        /// result is 2; with both at 0 it is 1.
        /// </summary>
        [DataMember]
        public double BlockSize
        {
            get
            {
                if (_blockSize > 0)
                {
                    return _blockSize;
                }
                if (_transformation != null && _transformation.BlockSize > 0)
                {
                    return _transformation.BlockSize;
                }
                return 1;
            }
            set
            {
                _blockSize = value;
            }
        }

        /// <summary>
        /// False with no transformation or a BSN transformation, so only other transformations
        /// allow editing.
        /// </summary>
        public bool CanEditTransFormationMontage
        {
            get
            {
                return Transformation != null && !Transformation.IsBSNTransformation();
            }
        }
    }
}
