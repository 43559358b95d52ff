/*
 * Maps one label entry of a stored SVM model, keyed by the pair SVMModelId and labelindex, so each
 * model holds at most one label per index. CreateSVMLabel fills all three columns through the
 * setters. Both key setters skip unchanged values, while label reports on every assignment.
 */
using System;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;

namespace ralvaTra.Signum.MachineLearning.Data
{
    [Serializable]
    [EdmEntityType(NamespaceName = "SVMModel", Name = "SVMLabel")]
    [DataContract(IsReference = true)]
    public class SVMLabel : EntityObject
    {
        private global::System.Guid _SVMModelId;
        private int _labelindex;
        private int _label;

        /// <summary>
        /// Two labels with the same SVMModelId and labelindex share one entity key, so both cannot
        /// be tracked in one context.
        /// </summary>
        public static SVMLabel CreateSVMLabel(Guid sVMModelId, int labelindex, int label)
        {
            return new SVMLabel
            {
                SVMModelId = sVMModelId,
                labelindex = labelindex,
                label = label,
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
        public int labelindex
        {
            get
            {
                return _labelindex;
            }
            set
            {
                // Each key part is guarded on its own. Changing only labelindex reports only
                // labelindex, and setting an equal index reports nothing.
                if (_labelindex != value)
                {
                    ReportPropertyChanging("labelindex");
                    _labelindex = StructuralObject.SetValidValue(value, "labelindex");
                    ReportPropertyChanged("labelindex");
                }
            }
        }

        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public int label
        {
            get
            {
                return _label;
            }
            set
            {
                ReportPropertyChanging("label");
                _label = StructuralObject.SetValidValue(value, "label");
                ReportPropertyChanged("label");
            }
        }

        #endregion
    }
}
