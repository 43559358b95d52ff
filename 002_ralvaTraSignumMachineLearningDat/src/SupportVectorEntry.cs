/*
 * Maps one feature value of a support vector, keyed by SVMModelId, VectorIndex and FeatureIndex,
 * so a vector holds at most one value per feature index. Grouping rows by SVMModelId and
 * VectorIndex collects a vector's values, with FeatureIndex giving each value's position, and
 * SupportVector supplies the class index for the same pair. Value reports on every set, while the
 * key setters skip unchanged values.
 */
using System;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;

namespace ralvaTra.Signum.MachineLearning.Data
{
    [Serializable]
    [EdmEntityType(NamespaceName = "SVMModel", Name = "SupportVectorEntry")]
    [DataContract(IsReference = true)]
    public class SupportVectorEntry : EntityObject
    {
        private global::System.Guid _SVMModelId;
        private int _VectorIndex;
        private int _FeatureIndex;
        private double _Value;

        /// <summary>
        /// Example: values 0.5 and -1.2 for features 1 and 3 of vector 0 in model g become two
        /// rows, (g, 0, 1, 0.5) and (g, 0, 3, -1.2). A feature with no row simply has no entry
        /// here.
        /// </summary>
        public static SupportVectorEntry CreateSupportVectorEntry(Guid sVMModelId, int vectorIndex, int featureIndex, double value)
        {
            return new SupportVectorEntry
            {
                SVMModelId = sVMModelId,
                VectorIndex = vectorIndex,
                FeatureIndex = featureIndex,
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
        public int FeatureIndex
        {
            get
            {
                return _FeatureIndex;
            }
            set
            {
                // Guarded like the other key parts: setting the same FeatureIndex raises no
                // reports.
                if (_FeatureIndex != value)
                {
                    ReportPropertyChanging("FeatureIndex");
                    _FeatureIndex = StructuralObject.SetValidValue(value, "FeatureIndex");
                    ReportPropertyChanged("FeatureIndex");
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
                // Unlike the key parts, Value reports on each assignment, even when the new double
                // equals the stored one.
                ReportPropertyChanging("Value");
                _Value = StructuralObject.SetValidValue(value, "Value");
                ReportPropertyChanged("Value");
            }
        }

        #endregion
    }
}
