/*
 * Stores one string value as its own Guid-keyed entity, holding an exam identifier and a property
 * identifier as plain Guid columns rather than navigation properties. All four columns are
 * declared non-nullable. The Guids cannot be null anyway, while the string is checked by
 * SetValidValue, which throws on null. Setters report every write to the Entity Framework change
 * tracker, but only the key setter skips unchanged values.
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
    [EdmEntityType(NamespaceName = "ralvaTra.Patient.Data.PatManModel", Name = "CustomExamPropertyValue")]
    [DataContract(IsReference = true)]
    public class CustomExamPropertyValue : EntityObject
    {
        private System.Guid _CustomExamPropertyValueId;
        private System.Guid _ExamId;
        private System.Guid _CustomExamPropertyId;
        private string _Value;

        /// <summary>
        /// All four values are required; a null value argument throws from the Value setter after
        /// the three Guids have already been assigned, so no object is returned.
        /// </summary>
        public static CustomExamPropertyValue CreateCustomExamPropertyValue(Guid customExamPropertyValueId, Guid examId, Guid customExamPropertyId, string value)
        {
            return new CustomExamPropertyValue() { CustomExamPropertyValueId = customExamPropertyValueId, ExamId = examId, CustomExamPropertyId = customExamPropertyId, Value = value };
        }

        [EdmScalarProperty(EntityKeyProperty = true, IsNullable = false)]
        [DataMember]
        public System.Guid CustomExamPropertyValueId
        {
            get
            {
                return _CustomExamPropertyValueId;
            }
            set
            {
                if (_CustomExamPropertyValueId != value)
                {
                    this.ReportPropertyChanging("CustomExamPropertyValueId");
                    _CustomExamPropertyValueId = StructuralObject.SetValidValue(value, "CustomExamPropertyValueId");
                    this.ReportPropertyChanged("CustomExamPropertyValueId");
                }
            }
        }

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public System.Guid ExamId
        {
            get
            {
                return _ExamId;
            }
            set
            {
                // There is no change check here, so writing the same ExamId still raises both
                // notifications. Any Guid is accepted, including Guid.Empty, since nothing in this
                // class checks it against another entity.
                this.ReportPropertyChanging("ExamId");
                _ExamId = StructuralObject.SetValidValue(value, "ExamId");
                this.ReportPropertyChanged("ExamId");
            }
        }

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public System.Guid CustomExamPropertyId
        {
            get
            {
                return _CustomExamPropertyId;
            }
            set
            {
                // Kept as a raw Guid that is never checked against any other entity, and assigning
                // an equal value still raises both notifications.
                this.ReportPropertyChanging("CustomExamPropertyId");
                _CustomExamPropertyId = StructuralObject.SetValidValue(value, "CustomExamPropertyId");
                this.ReportPropertyChanged("CustomExamPropertyId");
            }
        }

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public string Value
        {
            get
            {
                return _Value;
            }
            set
            {
                this.ReportPropertyChanging("Value");
                // A non-nullable string: SetValidValue throws on null, so every row of this entity
                // carries a value.
                _Value = StructuralObject.SetValidValue(value, false, "Value");
                this.ReportPropertyChanged("Value");
            }
        }
    }
}
