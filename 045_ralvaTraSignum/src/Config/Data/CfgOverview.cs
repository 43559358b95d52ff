/*
 * Stores one overview display setup as an Entity Framework entity keyed by OverviewId, holding the
 * montage and transformation only as Guid references and the optional filter and display values as
 * nullable columns. CopyFrom, which the Overview constructor also uses, flattens an Overview into
 * these columns, turning NaN filters into null and the numerical flag into 1 or 0. ConvertToInfo
 * goes the other way. It rebuilds an Overview with stub Montage and Transformation objects that
 * carry only their ids, replaces nulls with zeros, and fills the Overview's Parameters dictionary
 * from the related CfgOverviewParameter collection.
 */
using System;
using System.Collections.Generic;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using ralvaTra.Signum.Data;

namespace ralvaTra.Signum.Config.Data
{
    [Serializable]
    [EdmEntityType(NamespaceName = "ConfigModel", Name = "CfgOverview")]
	[DataContract(IsReference = true)]
    public class CfgOverview : EntityObject, ICfgBase
    {
        /// <summary>
        /// Entity key. The setter skips notifications when it is given the current value, whereas
        /// every other setter reports a change on each assignment.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = true, IsNullable = false)]
		[DataMember]
        public System.Guid OverviewId
        {
            get
            {
                return _OverviewId;
            }
            set
            {
                if (_OverviewId != value)
                {
                    ReportPropertyChanging("OverviewId");
                    _OverviewId = StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("OverviewId");
                }
            }
        }
        private global::System.Guid _OverviewId;
    
        /// <summary>
        /// Copied straight from the Overview by CopyFrom and handed back to the Overview
        /// constructor by ConvertToInfo.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
		[DataMember]
        public System.Guid OverviewSetupId
        {
            get
            {
                return _OverviewSetupId;
            }
            set
            {
                ReportPropertyChanging("OverviewSetupId");
                _OverviewSetupId = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("OverviewSetupId");
            }
        }
        private global::System.Guid _OverviewSetupId;
    
        /// <summary>
        /// Reference to a transformation by id only. When CopyFrom sees a null Transformation, this
        /// stays Guid.Empty on a new entity or keeps its earlier value on an existing one.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
		[DataMember]
        public System.Guid TransformationId
        {
            get
            {
                return _TransformationId;
            }
            set
            {
                ReportPropertyChanging("TransformationId");
                _TransformationId = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("TransformationId");
            }
        }
        private global::System.Guid _TransformationId;
    
        /// <summary>
        /// Reference to a montage by id only, with the same null handling in CopyFrom as
        /// TransformationId. ConvertToInfo wraps this id in a new Montage.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
		[DataMember]
        public System.Guid MontageId
        {
            get
            {
                return _MontageId;
            }
            set
            {
                ReportPropertyChanging("MontageId");
                _MontageId = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("MontageId");
            }
        }
        private global::System.Guid _MontageId;
    
        /// <summary>
        /// Non-nullable and passed both ways unchanged.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
		[DataMember]
        public double ViewPortion
        {
            get
            {
                return _ViewPortion;
            }
            set
            {
                ReportPropertyChanging("ViewPortion");
                _ViewPortion = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("ViewPortion");
            }
        }
        private double _ViewPortion;
    
        /// <summary>
        /// Neither CopyFrom nor ConvertToInfo reads or writes this column.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
		[DataMember]
        public Nullable<global::System.DateTime> LastUpdated
        {
            get
            {
                return _LastUpdated;
            }
            set
            {
                ReportPropertyChanging("LastUpdated");
                _LastUpdated = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("LastUpdated");
            }
        }
        private Nullable<global::System.DateTime> _LastUpdated;
    
        /// <summary>
        /// Null here stands for a NaN LowPass on the Overview. ConvertToInfo turns null into 0.0,
        /// so a value traced as NaN → null → 0.0 does not come back as NaN.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
		[DataMember]
        public Nullable<double> LowPass
        {
            get
            {
                return _LowPass;
            }
            set
            {
                ReportPropertyChanging("LowPass");
                _LowPass = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("LowPass");
            }
        }
        private Nullable<double> _LowPass;
    
        /// <summary>
        /// Uses the same NaN-to-null mapping in CopyFrom and the same null-to-0.0 fallback in
        /// ConvertToInfo as LowPass.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
		[DataMember]
        public Nullable<double> HighPass
        {
            get
            {
                return _HighPass;
            }
            set
            {
                ReportPropertyChanging("HighPass");
                _HighPass = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("HighPass");
            }
        }
        private Nullable<double> _HighPass;
    
        /// <summary>
        /// A null value becomes 0 when ConvertToInfo builds the Overview.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
		[DataMember]
        public Nullable<int> DisplayOrder
        {
            get
            {
                return _DisplayOrder;
            }
            set
            {
                ReportPropertyChanging("DisplayOrder");
                _DisplayOrder = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("DisplayOrder");
            }
        }
        private Nullable<int> _DisplayOrder;
    
        /// <summary>
        /// Stored as an int flag: CopyFrom writes 1 when the Overview's DisplayNumerical is true
        /// and 0 otherwise, and ConvertToInfo passes the stored value to the Overview constructor
        /// as it is.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
		[DataMember]
        public Nullable<int> DisplayNumerical
        {
            get
            {
                return _DisplayNumerical;
            }
            set
            {
                ReportPropertyChanging("DisplayNumerical");
                _DisplayNumerical = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("DisplayNumerical");
            }
        }
        private Nullable<int> _DisplayNumerical;
    
        /// <summary>
        /// The true passed to SetValidValue marks the string column as nullable, so null is
        /// accepted here.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
		[DataMember]
        public string NumericalDisplayColor
        {
            get
            {
                return _NumericalDisplayColor;
            }
            set
            {
                ReportPropertyChanging("NumericalDisplayColor");
                _NumericalDisplayColor = StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("NumericalDisplayColor");
            }
        }
        private string _NumericalDisplayColor;
    
        /// <summary>
        /// Non-nullable and copied both ways unchanged.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
		[DataMember]
        public double BlockSize
        {
            get
            {
                return _BlockSize;
            }
            set
            {
                ReportPropertyChanging("BlockSize");
                _BlockSize = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("BlockSize");
            }
        }
        private double _BlockSize;
    
        /// <summary>
        /// Filled from Overview.MaxValue and given back as MaxValue. Unlike MinAmplitude, it is not
        /// nullable, so it needs no fallback.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
		[DataMember]
        public double MaxAmplitude
        {
            get
            {
                return _MaxAmplitude;
            }
            set
            {
                ReportPropertyChanging("MaxAmplitude");
                _MaxAmplitude = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("MaxAmplitude");
            }
        }
        private double _MaxAmplitude;
    
        /// <summary>
        /// Filled from Overview.MinValue. A null value becomes 0.0 in ConvertToInfo.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
		[DataMember]
        public Nullable<double> MinAmplitude
        {
            get
            {
                return _MinAmplitude;
            }
            set
            {
                ReportPropertyChanging("MinAmplitude");
                _MinAmplitude = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("MinAmplitude");
            }
        }
        private Nullable<double> _MinAmplitude;
    
        /// <summary>
        /// MaxPower, like FrequencyResolution, Notch and ScalingMode below, is neither read nor
        /// written by CopyFrom or ConvertToInfo.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
		[DataMember]
        public Nullable<double> MaxPower
        {
            get
            {
                return _MaxPower;
            }
            set
            {
                ReportPropertyChanging("MaxPower");
                _MaxPower = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("MaxPower");
            }
        }
        private Nullable<double> _MaxPower;
    
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
		[DataMember]
        public Nullable<double> FrequencyResolution
        {
            get
            {
                return _FrequencyResolution;
            }
            set
            {
                ReportPropertyChanging("FrequencyResolution");
                _FrequencyResolution = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("FrequencyResolution");
            }
        }
        private Nullable<double> _FrequencyResolution;
    
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
		[DataMember]
        public Nullable<bool> Notch
        {
            get
            {
                return _Notch;
            }
            set
            {
                ReportPropertyChanging("Notch");
                _Notch = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("Notch");
            }
        }
        private Nullable<bool> _Notch;
    
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
		[DataMember]
        public Nullable<int> ScalingMode
        {
            get
            {
                return _ScalingMode;
            }
            set
            {
                ReportPropertyChanging("ScalingMode");
                _ScalingMode = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("ScalingMode");
            }
        }
        private Nullable<int> _ScalingMode;
    
        /// <summary>
        /// Child parameter rows linked through FK_OverviewParameter_Overview. They are left out of
        /// XML and SOAP serialization but are still a data contract member. Reads go through the
        /// RelationshipManager, and assigning null is ignored, which leaves the current collection
        /// in place.
        /// </summary>
        [XmlIgnore]
        [SoapIgnore]
        [DataMember]
        [EdmRelationshipNavigationProperty("ConfigModel", "FK_OverviewParameter_Overview", "CfgOverviewParameter")]
        public EntityCollection<CfgOverviewParameter> CfgOverviewParameters
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<CfgOverviewParameter>("ConfigModel.FK_OverviewParameter_Overview", "CfgOverviewParameter");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<CfgOverviewParameter>("ConfigModel.FK_OverviewParameter_Overview", "CfgOverviewParameter", value);
                }
            }
        }

        /// <summary>
        /// Create a new CfgOverview object.
        /// </summary>
        /// <param name="overviewId">Initial value of the OverviewId property.</param>
        /// <param name="overviewSetupId">Initial value of the OverviewSetupId property.</param>
        /// <param name="transformationId">Initial value of the TransformationId property.</param>
        /// <param name="montageId">Initial value of the MontageId property.</param>
        /// <param name="viewPortion">Initial value of the ViewPortion property.</param>
        /// <param name="blockSize">Initial value of the BlockSize property.</param>
        /// <param name="maxAmplitude">Initial value of the MaxAmplitude property.</param>
        public static CfgOverview CreateCfgOverview(global::System.Guid overviewId, global::System.Guid overviewSetupId, global::System.Guid transformationId, global::System.Guid montageId, double viewPortion, double blockSize, double maxAmplitude)
        {
            // Sets only the non-nullable columns; every nullable one stays null.
            CfgOverview cfgOverview = new CfgOverview();
            cfgOverview.OverviewId = overviewId;
            cfgOverview.OverviewSetupId = overviewSetupId;
            cfgOverview.TransformationId = transformationId;
            cfgOverview.MontageId = montageId;
            cfgOverview.ViewPortion = viewPortion;
            cfgOverview.BlockSize = blockSize;
            cfgOverview.MaxAmplitude = maxAmplitude;
            return cfgOverview;
        }

        /// <summary>
        /// Parameterless constructor for Entity Framework and the serializers; all Guids stay empty
        /// and the nullable columns stay null.
        /// </summary>
        public CfgOverview()
        {
        }
        /// <summary>
        /// Builds the entity from an Overview by delegating to CopyFrom, so it follows the same
        /// mapping rules.
        /// </summary>
        public CfgOverview(Overview overview)
        {
            CopyFrom(overview);
        }
        /// <summary>
        /// Overwrites the columns from overview through the property setters, so every copied value
        /// raises change notifications. The overview argument must not be null. Columns with no
        /// source here, such as LastUpdated or ScalingMode, keep their current values.
        /// </summary>
        public void CopyFrom(Overview overview)
        {
            OverviewId = overview.OverviewId;
            OverviewSetupId = overview.OverviewSetupId;
            // A null Montage or Transformation leaves the matching Guid untouched instead of
            // clearing it.
            if (overview.Montage != null)
                MontageId = overview.Montage.MontageId;
            if (overview.Transformation != null)
                TransformationId = overview.Transformation.TransformationId;
            ViewPortion = overview.ViewPortion;
            // NaN is stored as null; any other number, such as 0.5, is stored as it is.
            LowPass = (double.IsNaN(overview.LowPass)) ? (double?)null : overview.LowPass;
            HighPass = (double.IsNaN(overview.HighPass)) ? (double?)null : overview.HighPass;
            DisplayOrder = overview.DisplayOrder;
            DisplayOrder = overview.DisplayOrder;
            // The bool is flattened to 1 for true and 0 for anything else.
            DisplayNumerical = (overview.DisplayNumerical == true) ? 1 : 0;
            NumericalDisplayColor = overview.NumericalDisplayColor;
            BlockSize = overview.BlockSize;
            // The Overview's MaxValue and MinValue map to the Amplitude columns here.
            MaxAmplitude = overview.MaxValue;
            MinAmplitude = overview.MinValue;
        }
        /// <summary>
        /// Rebuilds an Overview from the columns. The Transformation and Montage passed in are new
        /// objects that hold only their ids, not loaded records, and the Montage is built with a
        /// null id list.
        /// </summary>
        public ISettingsInfo ConvertToInfo()
        {
            var transformation = new Transformation { TransformationId = TransformationId };
            var montage = new Montage((IEnumerable<Guid>)null) { MontageId = MontageId };
            // Nullable columns fall back to zero: a null LowPass, HighPass or MinAmplitude becomes
            // 0.0 and a null DisplayOrder becomes 0.
            var overview = new Overview(OverviewId, OverviewSetupId, transformation, montage, ViewPortion,
                LowPass ?? 0.0d, HighPass ?? 0.0d, DisplayOrder ?? 0, DisplayNumerical, NumericalDisplayColor)
            {
                BlockSize = BlockSize,
                MaxValue = MaxAmplitude,
                MinValue = MinAmplitude ?? 0.0d
            };
            // A new dictionary is assigned before filling, so only entries from the related
            // collection end up in Parameters.
            overview.Parameters = new Dictionary<string, double>();
            foreach (var p in CfgOverviewParameters)
            {
                // Dictionary.Add throws ArgumentException if two related parameters share a
                // ParameterName.
                overview.Parameters.Add(p.ParameterName, p.Value);
            }
            return overview;
        }
    }
}
