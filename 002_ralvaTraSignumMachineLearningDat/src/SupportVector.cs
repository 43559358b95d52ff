/*
 * Maps one row per support vector of a stored SVM model, keyed by SVMModelId and VectorIndex, with
 * ClassIndex as its only non-key column. SupportVectorCoef and SupportVectorEntry start their keys
 * with the same pair, so their rows can be matched to a vector by SVMModelId plus VectorIndex. No
 * navigation property links these entities here.
 */
using System;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;

namespace ralvaTra.Signum.MachineLearning.Data
{
    [Serializable]
    [EdmEntityType(NamespaceName = "SVMModel", Name = "SupportVector")]
    [DataContract(IsReference = true)]
    public class SupportVector : EntityObject
    {
        private global::System.Guid _SVMModelId;
        private int _VectorIndex;
        private int _ClassIndex;

        /// <summary>
        /// All three values pass through the setters. The key setters report only when the new
        /// value differs from the field's current one; ClassIndex always reports.
        /// </summary>
        public static SupportVector CreateSupportVector(global::System.Guid sVMModelId, int vectorIndex, int classIndex)
        {
            return new SupportVector
            {
                SVMModelId = sVMModelId,
                VectorIndex = vectorIndex,
                ClassIndex = classIndex,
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
                // Example: for a vector with SVMModelId g and VectorIndex 4, a coefficient row (g,
                // 4, c) and an entry row (g, 4, f) belong to it, because both begin with the same
                // two key parts.
                if (_VectorIndex != value)
                {
                    ReportPropertyChanging("VectorIndex");
                    _VectorIndex = StructuralObject.SetValidValue(value, "VectorIndex");
                    ReportPropertyChanged("VectorIndex");
                }
            }
        }

        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public int ClassIndex
        {
            get
            {
                return _ClassIndex;
            }
            set
            {
                ReportPropertyChanging("ClassIndex");
                _ClassIndex = StructuralObject.SetValidValue(value, "ClassIndex");
                ReportPropertyChanged("ClassIndex");
            }
        }

        #endregion
    }
}
