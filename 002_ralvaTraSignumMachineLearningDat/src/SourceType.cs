/*
 * Maps a lookup row that pairs a key with a required name. Model points to it through SourceTypeId
 * and its SourceType property, and CreateSourceType fills both columns through the setters.
 */
using System;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;

namespace ralvaTra.Signum.MachineLearning.Data
{
    [Serializable]
    [EdmEntityType(NamespaceName = "SVMModel", Name = "SourceType")]
    [DataContract(IsReference = true)]
    public class SourceType : EntityObject
    {
        private System.Guid _SourceTypeId;
        private string _Name;

        public static SourceType CreateSourceType(Guid sourceTypeId, string name)
        {
            return new SourceType
            {
                SourceTypeId = sourceTypeId,
                Name = name,
            };
        }

        #region Scalar Properties

        [EdmScalarPropertyAttribute(EntityKeyProperty = true, IsNullable = false)]
        [DataMember]
        public System.Guid SourceTypeId
        {
            get
            {
                return _SourceTypeId;
            }
            set
            {
                // Unchanged keys raise no reports. Model.SourceType compares this id against its
                // own SourceTypeId before copying it, so assigning a null SourceType leaves that
                // id unchanged.
                if (_SourceTypeId != value)
                {
                    ReportPropertyChanging("SourceTypeId");
                    _SourceTypeId = StructuralObject.SetValidValue(value, "SourceTypeId");
                    ReportPropertyChanged("SourceTypeId");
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
