/*
 * Holds the parameters and trained data of a support vector machine model as an Entity Framework
 * EntityObject that implements IModel. Each mapped scalar property stores into its private field
 * through StructuralObject.SetValidValue, between ReportPropertyChanging and
 * ReportPropertyChanged, so the object context's change tracking and any bound views see the edit.
 * The ...String properties are text wrappers over the numeric parameters: they parse the input and
 * write through the typed setter, so all storage still goes through one path. The array properties
 * carry support-vector data for data-contract serialization only, with no mapping or
 * notifications.
 */
using System;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;


namespace ralvaTra.Signum.MachineLearning.Data
{
    [Serializable]
    [EdmEntityTypeAttribute(NamespaceName = "SVMModel", Name = "SVMModel")]
    [DataContract(IsReference = true)]
    public class SVMModel : EntityObject, IModel
    {
        /// <summary>
        /// Sets only the properties the mapping marks non-nullable; optional values such as Nu or
        /// Gamma stay null until assigned. The initializer runs the normal setters, so change
        /// notifications fire during construction.
        /// </summary>
        public static SVMModel CreateSVMModel(global::System.Guid sVMModelId, global::System.Guid modelId, global::System.Int32 kernelType, global::System.Int32 svmType)
        {
            return new SVMModel
            {
                SVMModelId = sVMModelId,
                ModelId = modelId,
                KernelType = kernelType,
                SvmType = svmType
            };
        }

        #region Primitive Properties

        /// <summary>
        /// EntityKeyProperty = true makes SVMModelId the entity key, the identity the object
        /// context uses to tell model rows apart.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = true, IsNullable = false)]
        [DataMember()]
        public global::System.Guid SVMModelId
        {
            get
            {
                return _SVMModelId;
            }
            set
            {
                // Only the key property skips the update when the value is unchanged; the other
                // setters report a change on every assignment, even of the same value.
                if (_SVMModelId != value)
                {
                    ReportPropertyChanging("SVMModelId");
                    // SetValidValue runs between the two reports, so the tracker sees the old
                    // value at Changing and the new one at Changed.
                    _SVMModelId = StructuralObject.SetValidValue(value, "SVMModelId");
                    ReportPropertyChanged("SVMModelId");
                }
            }
        }
        private global::System.Guid _SVMModelId;
        #endregion

        #region Primitive Properties

        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMember()]
        public global::System.Guid ModelId
        {
            get
            {
                return _ModelId;
            }
            set
            {
                ReportPropertyChanging("ModelId");
                _ModelId = StructuralObject.SetValidValue(value, "ModelId");
                ReportPropertyChanged("ModelId");
            }
        }
        private global::System.Guid _ModelId;
        #endregion

        #region Primitive Properties

        /// <summary>
        /// IsNullable = true matches the Nullable&lt;double&gt; type: an unset Nu is null, which
        /// NuString renders as an empty string.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMember()]
        public global::System.Nullable<global::System.Double> Nu
        {
            get
            {
                return _Nu;
            }
            set
            {
                ReportPropertyChanging("Nu");
                _Nu = StructuralObject.SetValidValue(value, "Nu");
                ReportPropertyChanged("Nu");
            }
        }
        private global::System.Nullable<global::System.Double> _Nu;

        #endregion


        #region Primitive Properties

        /// <summary>
        /// Stored as a plain int; this class maps no number to a kernel, so any integer is
        /// accepted.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMember()]
        public global::System.Int32 KernelType
        {
            get
            {
                return _KernelType;
            }
            set
            {
                ReportPropertyChanging("KernelType");
                _KernelType = StructuralObject.SetValidValue(value, "KernelType");
                ReportPropertyChanged("KernelType");
            }
        }
        private global::System.Int32 _KernelType;
        #endregion

        #region Primitive Properties

        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMember()]
        public global::System.Nullable<global::System.Int32> Degree
        {
            get
            {
                return _Degree;
            }
            set
            {
                ReportPropertyChanging("Degree");
                _Degree = StructuralObject.SetValidValue(value, "Degree");
                ReportPropertyChanged("Degree");
            }
        }
        private global::System.Nullable<global::System.Int32> _Degree;

        #endregion

        #region Primitive Properties

        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMember()]
        public global::System.Nullable<global::System.Double> Gamma
        {
            get
            {
                return _Gamma;
            }
            set
            {
                ReportPropertyChanging("Gamma");
                _Gamma = StructuralObject.SetValidValue(value, "Gamma");
                ReportPropertyChanged("Gamma");
            }
        }
        private global::System.Nullable<global::System.Double> _Gamma;
        #endregion

        #region Primitive Properties

        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMember()]
        public global::System.Nullable<global::System.Double> Coef0
        {
            get
            {
                return _Coef0;
            }
            set
            {
                ReportPropertyChanging("Coef0");
                _Coef0 = StructuralObject.SetValidValue(value, "Coef0");
                ReportPropertyChanged("Coef0");
            }
        }
        private global::System.Nullable<global::System.Double> _Coef0;
        #endregion
        #region Primitive Properties

        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMember()]
        public global::System.Nullable<global::System.Double> C
        {
            get
            {
                return _C;
            }
            set
            {
                ReportPropertyChanging("C");
                _C = StructuralObject.SetValidValue(value, "C");
                ReportPropertyChanged("C");
            }
        }
        private global::System.Nullable<global::System.Double> _C;
        #endregion
        #region Primitive Properties

        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMember()]
        public global::System.Int32 SvmType
        {
            get
            {
                return _SvmType;
            }
            set
            {
                ReportPropertyChanging("SvmType");
                _SvmType = StructuralObject.SetValidValue(value, "SvmType");
                ReportPropertyChanged("SvmType");
            }
        }
        private global::System.Int32 _SvmType;
        #endregion

        #region Primitive Properties

        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMember()]
        public global::System.Nullable<global::System.Int32> CacheSize
        {
            get
            {
                return _CacheSize;
            }
            set
            {
                ReportPropertyChanging("CacheSize");
                _CacheSize = StructuralObject.SetValidValue(value, "CacheSize");
                ReportPropertyChanged("CacheSize");
            }
        }
        private global::System.Nullable<global::System.Int32> _CacheSize;
        #endregion
        #region Primitive Properties

        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMember()]
        public global::System.Nullable<global::System.Double> Epsilon
        {
            get
            {
                return _Epsilon;
            }
            set
            {
                ReportPropertyChanging("Epsilon");
                _Epsilon = StructuralObject.SetValidValue(value, "Epsilon");
                ReportPropertyChanged("Epsilon");
            }
        }
        private global::System.Nullable<global::System.Double> _Epsilon;
        #endregion

        /// <summary>
        /// Returns true for every state of the model; no property is inspected.
        /// </summary>
        public bool CheckInput()
        {
            return true;
        }
        /// <summary>
        /// Reading gives Nu.ToString(), which is the empty string when Nu is null. Writing parses
        /// with the current culture; on failure TryParse writes 0 to its out argument, so an empty
        /// box or 'abc' stores 0, not null.
        /// </summary>
        public string NuString
        {
            get
            {
                return Nu.ToString();
            }
            set
            {
                double nu=0.0;
                double.TryParse(value, out nu);
                this.Nu = nu;
                // The Nu setter above has already reported the change; this pair raises the same
                // notification again after the value is stored.
                ReportPropertyChanging("Nu");
                ReportPropertyChanged("Nu");
            }
        }
        public string DegreeString
        {
            get
            {
                return Degree.ToString();
            }
            set
            {
                int degree = 0;
                // int.TryParse rejects decimals: '2.5' fails and stores 0, while '3' stores 3.
                int.TryParse(value, out degree);
                Degree = degree;
                ReportPropertyChanging("Degree");
                ReportPropertyChanged("Degree");
            }
        }
        public string GammaString
        {
            get
            {
                return Gamma.ToString();
            }
            set
            {
                double gamma = 0.0;
                double.TryParse(value, out gamma);
                Gamma = gamma;
                ReportPropertyChanging("Gamma");
                ReportPropertyChanged("Gamma");
            }
        }
        public string Coef0String
        {
            get
            {
                return Coef0.ToString();
            }
            set
            {
                double coef0 = 0.0;
                double.TryParse(value, out coef0);
                Coef0 = coef0;
                ReportPropertyChanging("Coef0");
                ReportPropertyChanged("Coef0");
            }
        }
        /// <summary>
        /// Parsed like the other double wrappers; the default number styles allow exponents, so
        /// '1e3' stores 1000.
        /// </summary>
        public string CString{
            get
            {
                return C.ToString();
            }
            set
            {
                double c =0.0;
                double.TryParse(value, out c);
                C = c;
                ReportPropertyChanging("C");
                ReportPropertyChanged("C");
            }
        }
        public string EpsilonString
        {
            get
            {
                return Epsilon.ToString();
            }
            set
            {
                // The 0.001 start value is always overwritten: TryParse sets epsilon either to the
                // parsed number or to 0, so unparseable text stores 0.
                double epsilon = 0.001;
                double.TryParse(value, out epsilon);
                Epsilon = epsilon;
                ReportPropertyChanging("Epsilon");
                ReportPropertyChanged("Epsilon");
            }
        }
        public string CacheSizeString
        {
            get
            {
                return CacheSize.ToString();
            }
            set
            {
                // Same pattern as Epsilon: a failed parse yields 0, not the 100 set here, so 'big'
                // stores 0.
                int cacheSize = 100;
                int.TryParse(value, out cacheSize);
                CacheSize = cacheSize;
                ReportPropertyChanging("CacheSize");
                ReportPropertyChanged("CacheSize");
            }
        }

        /// <summary>
        /// These arrays carry the trained model data. They have DataMember but no Edm attribute or
        /// change reporting, so they travel with data-contract serialization, and the entity's
        /// change tracking does not see assignments to them.
        /// </summary>
        [DataMember()]
        public SupportVector[] SupportVectors { get; set; }
        [DataMember()]
        public SupportVectorCoef[] SupportVectorCoefs { get; set; }
        [DataMember()]
        public SupportVectorEntry[] SupportVectorEntries { get; set; }
        [DataMember()]
        public DecisionFunctionConstant[] DecisionFunctionConstants { get; set; }
        [DataMember()]
        public SVMLabel[] SupportLabels { get; set; }

    }
}
