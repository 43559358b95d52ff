/*
 * Maps one coefficient value of a support vector, keyed by SVMModelId, VectorIndex and CoefIndex,
 * so each vector of each model holds at most one value per coefficient index. The first two key
 * parts match the key of SupportVector, which lets a vector's coefficients be gathered by that
 * pair. Value is the only non-key column and reports on every set, while the three key setters
 * skip unchanged values.
 */
using System;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;

namespace ralvaTra.Signum.MachineLearning.Data
{
    [Serializable]
    [EdmEntityType(NamespaceName = "SVMModel", Name = "SupportVectorCoef")]
    [DataContract(IsReference = true)]
    public class SupportVectorCoef : EntityObject
    {
        private global::System.Guid _SVMModelId;
        private int _VectorIndex;
        private int _CoefIndex;
        private double _Value;

        /// <summary>
        /// The parameters follow the key order of the row. Creating the same (SVMModelId,
        /// VectorIndex, CoefIndex) triple twice gives two objects with a single entity key, so only
        /// one of them can be tracked in a context.
        /// </summary>
        public static SupportVectorCoef CreateSupportVectorCoef(global::System.Guid sVMModelId, int vectorIndex, int coefIndex, double value)
        {
            return new SupportVectorCoef
            {
                SVMModelId = sVMModelId,
                VectorIndex = vectorIndex,
                CoefIndex = coefIndex,
                Value = value,
            };
        }

        #region Scalar Properties

        [EdmScalarPropertyAttribute(EntityKeyProperty = true, IsNullable = false)]
        [DataMember]
        public global::System.Guid SVMModelId
        {
            get
            {
                return _SVMModelId;
            }
            set
            {
                if (_SVMModelId != value)
                {
                    ReportPropertyChanging("SVMModelId");
                    _SVMModelId = StructuralObject.SetValidValue(value, "SVMModelId");
                    ReportPropertyChanged("SVMModelId");
                }
            }
        }

        [EdmScalarPropertyAttribute(EntityKeyProperty = true, IsNullable = false)]
        [DataMember]
        public int VectorIndex
        {
            get
            {
                return _VectorIndex;
            }
            set
            {
                if (_VectorIndex != value)
                {
                    ReportPropertyChanging("VectorIndex");
                    _VectorIndex = StructuralObject.SetValidValue(value, "VectorIndex");
                    ReportPropertyChanged("VectorIndex");
                }
            }
        }

        [EdmScalarPropertyAttribute(EntityKeyProperty = true, IsNullable = false)]
        [DataMember]
        public int CoefIndex
        {
            get
            {
                return _CoefIndex;
            }
            set
            {
                // Each key part is checked separately. Changing CoefIndex alone reports only
                // CoefIndex, and setting an equal index reports nothing.
                if (_CoefIndex != value)
                {
                    ReportPropertyChanging("CoefIndex");
                    _CoefIndex = StructuralObject.SetValidValue(value, "CoefIndex");
                    ReportPropertyChanged("CoefIndex");
                }
            }
        }

        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public double Value
        {
            get
            {
                return _Value;
            }
            set
            {
                ReportPropertyChanging("Value");
                // No range check is made; SetValidValue passes the double through as given.
                _Value = StructuralObject.SetValidValue(value, "Value");
                ReportPropertyChanged("Value");
            }
        }

        #endregion
    }
}
