/*
 * Maps a named property definition keyed by a Guid, and reports changes to both of its columns to
 * the Entity Framework tracker. Unlike the other entities here, its only non-key column is
 * required.
 */
using System;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Xml.Serialization;
using ralvaTra.Patient.Extensions;

namespace ralvaTra.Patient.Data
{
    [Serializable]
    [EdmEntityType(NamespaceName = "ralvaTra.Patient.Data.PatManModel", Name = "CustomExamProperty")]
    [DataContract(IsReference = true)]
    public class CustomExamProperty : EntityObject
    {
        private System.Guid _CustomExamPropertyId;
        private string _Name;

        /// <summary>
        /// Both arguments are required: a null name makes the Name setter throw, so this factory
        /// cannot build an instance without one.
        /// </summary>
        public static CustomExamProperty CreateCustomExamProperty(Guid customExamPropertyId, string name)
        {
            return new CustomExamProperty() { CustomExamPropertyId = customExamPropertyId, Name = name };
        }

        [EdmScalarProperty(EntityKeyProperty = true, IsNullable = false)]
        [DataMember]
        public System.Guid CustomExamPropertyId
        {
            get
            {
                return _CustomExamPropertyId;
            }
            set
            {
                // Guids compare by value, so reassigning the same identifier skips the
                // notifications.
                if (_CustomExamPropertyId != value)
                {
                    this.ReportPropertyChanging("CustomExamPropertyId");
                    _CustomExamPropertyId = StructuralObject.SetValidValue(value, "CustomExamPropertyId");
                    this.ReportPropertyChanged("CustomExamPropertyId");
                }
            }
        }

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public string Name
        {
            get
            {
                return _Name;
            }
            set
            {
                this.ReportPropertyChanging("Name");
                // False marks the column non-nullable, so SetValidValue rejects a null name with
                // an exception instead of storing it.
                _Name = StructuralObject.SetValidValue(value, false, "Name");
                this.ReportPropertyChanged("Name");
            }
        }
    }
}
