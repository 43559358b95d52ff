/*
 * Maps a lookup row that pairs a key with a required name; Model selects its model type from these
 * rows. Only the key setter skips unchanged values. Name reports on every set and, because of its
 * non-nullable flag, rejects null.
 */
using System;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;

namespace ralvaTra.Signum.MachineLearning.Data
{
    [Serializable]
    [EdmEntityType(NamespaceName = "SVMModel", Name = "ModelType")]
    [DataContract(IsReference = true)]
    public class ModelType : EntityObject
    {
        private System.Guid _ModelTypeId;
        private string _Name;

        public static ModelType CreateModelType(Guid modelTypeId, string name)
        {
            return new ModelType
            {
                ModelTypeId = modelTypeId,
                Name = name,
            };
        }

        #region Scalar Properties

        [EdmScalarPropertyAttribute(EntityKeyProperty = true, IsNullable = false)]
        [DataMember]
        public System.Guid ModelTypeId
        {
            get
            {
                return _ModelTypeId;
            }
            set
            {
                // Re-assigning the current key raises no reports. Model.ModelType compares this id
                // against its own ModelTypeId to decide whether to copy it.
                if (_ModelTypeId != value)
                {
                    ReportPropertyChanging("ModelTypeId");
                    _ModelTypeId = StructuralObject.SetValidValue(value, "ModelTypeId");
                    ReportPropertyChanged("ModelTypeId");
                }
            }
        }

        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public string Name
        {
            get
            {
                return _Name;
            }
            set
            {
                ReportPropertyChanging("Name");
                _Name = StructuralObject.SetValidValue(value, false, "Name");
                ReportPropertyChanged("Name");
            }
        }

        #endregion
    }
}
