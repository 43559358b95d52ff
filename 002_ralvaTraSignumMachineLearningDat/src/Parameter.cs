/*
 * Maps a name/value pair keyed by its own Guid, with both strings stored as required columns.
 * CreateParameter fills all three values through the setters, so each assignment reports its
 * change and both strings are checked for null. The value is kept as text, so the caller must
 * format and parse any number stored in it.
 */
using System;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;

namespace ralvaTra.Signum.MachineLearning.Data
{
    [Serializable]
    [EdmEntityType(NamespaceName = "SVMModel", Name = "Parameter")]
    [DataContract(IsReference = true)]
    public class Parameter : EntityObject
    {
        private System.Guid _ParameterId;
        private string _Name;
        private string _Value;

        public static Parameter CreateParameter(Guid parameterId, string name, string value)
        {
            return new Parameter
            {
                ParameterId = parameterId,
                Name = name,
                Value = value,
            };
        }

        #region Scalar Properties

        [EdmScalarPropertyAttribute(EntityKeyProperty = true, IsNullable = false)]
        [DataMember]
        public System.Guid ParameterId
        {
            get
            {
                return _ParameterId;
            }
            set
            {
                // Only the key setter is guarded. Setting an equal ParameterId raises no reports,
                // while Name and Value report on every assignment, even of the same text.
                if (_ParameterId != value)
                {
                    ReportPropertyChanging("ParameterId");
                    _ParameterId = StructuralObject.SetValidValue(value, "ParameterId");
                    ReportPropertyChanged("ParameterId");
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

        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public string Value
        {
            get
            {
                return _Value;
            }
            set
            {
                // Value also goes through the non-nullable flag, so a null value is rejected with
                // an exception after the changing report has already been raised.
                ReportPropertyChanging("Value");
                _Value = StructuralObject.SetValidValue(value, false, "Value");
                ReportPropertyChanged("Value");
            }
        }

        #endregion
    }
}
