using System;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;

namespace ralvaTra.Patient.Data.HL7
{
    [Serializable]
    [EdmEntityType(NamespaceName = "ralvaTra.Patient.Data.HL7.MALinkModel", Name = "UniversalTestType")]
    [DataContract(IsReference = true)]
    public class UniversalTestType : EntityObject
    {
        public static UniversalTestType CreateUniversalTestType(global::System.Guid testTypeID,
                                                                global::System.String description,
                                                                global::System.String abbrevation)
        {
            var universalTestType = new UniversalTestType
                                    {
                                        TestTypeID = testTypeID,
                                        Description = description,
                                        Abbrevation = abbrevation
                                    };
            return universalTestType;
        }

        #region Primitive Properties

        [EdmScalarProperty(EntityKeyProperty = true, IsNullable = false)]
        [DataMember]
        public global::System.Guid TestTypeID
        {
            get { return _TestTypeID; }
            set
            {
                if (_TestTypeID != value)
                {
                    ReportPropertyChanging("TestTypeID");
                    _TestTypeID = StructuralObject.SetValidValue(value, "TestTypeID");
                    ReportPropertyChanged("TestTypeID");
                }
            }
        }

        private global::System.Guid _TestTypeID;

        [EdmScalarProperty(EntityKeyProperty = true, IsNullable = false)]
        [DataMember]
        public global::System.String Description
        {
            get { return _Description; }
            set
            {
                if (_Description != value)
                {
                    ReportPropertyChanging("Description");
                    _Description = StructuralObject.SetValidValue(value, false, "Description");
                    ReportPropertyChanged("Description");
                }
            }
        }

        private global::System.String _Description;

        [EdmScalarProperty(EntityKeyProperty = true, IsNullable = false)]
        [DataMember]
        public global::System.String Abbrevation
        {
            get { return _Abbrevation; }
            set
            {
                if (_Abbrevation != value)
                {
                    ReportPropertyChanging("Abbrevation");
                    _Abbrevation = StructuralObject.SetValidValue(value, false, "Abbrevation");
                    ReportPropertyChanged("Abbrevation");
                }
            }
        }

        private global::System.String _Abbrevation;

        #endregion
    }
}
