/*
 * Defines an Entity Framework entity with an integer key and three nullable payload columns: two
 * byte arrays and a string. Each setter wraps its write in ReportPropertyChanging and
 * ReportPropertyChanged so the object context's change tracker records the edit.
 * StructuralObject.SetValidValue enforces the nullability declared in the EdmScalarProperty
 * attribute. The class is also a WCF data contract with IsReference set, so shared instances keep
 * their identity when serialized.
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
    [EdmEntityType(NamespaceName = "ralvaTra.Patient.Data.PatManModel", Name = "CostOperation")]
    [DataContract(IsReference = true)]
    public class CostOperation : EntityObject
    {
        private int _CostOperationId;
        private byte[] _RawData;
        private string _HashCA;
        private byte[] _Keys;
        /// <summary>
        /// Factory that sets only the key; RawData, HashCA and Keys stay null, which their
        /// IsNullable mapping allows.
        /// </summary>
        public static CostOperation CreateCostOperation(int costOperationId)
        {
            return new CostOperation() { CostOperationId = costOperationId };
        }

        [EdmScalarProperty(EntityKeyProperty = true, IsNullable = false)]
        [DataMember]
        public int CostOperationId
        {
            get
            {
                return _CostOperationId;
            }
            set
            {
                // Only a real change raises notifications, so assigning the current key again does
                // nothing and does not mark the entity modified.
                if (_CostOperationId != value)
                {
                    this.ReportPropertyChanging("CostOperationId");
                    _CostOperationId = StructuralObject.SetValidValue(value, "CostOperationId");
                    this.ReportPropertyChanged("CostOperationId");
                }
            }
        }

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public byte[] RawData
        {
            get
            {
                return StructuralObject.GetValidValue(_RawData);
            }
            set
            {
                // Unlike the key setter, there is no equality check here: assigning the same array
                // still raises both notifications.
                this.ReportPropertyChanging("RawData");
                _RawData = StructuralObject.SetValidValue(value, true, "RawData");
                this.ReportPropertyChanged("RawData");
            }
        }

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public string HashCA
        {
            get
            {
                return _HashCA;
            }
            set
            {
                this.ReportPropertyChanging("HashCA");
                // Passing true lets null through, so a null string is stored as null rather than
                // rejected.
                this._HashCA = StructuralObject.SetValidValue(value, true, "HashCA");
                this.ReportPropertyChanged("HashCA");
            }
        }

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public byte[] Keys
        {
            get
            {
                return StructuralObject.GetValidValue(_Keys);
            }
            set
            {
                this.ReportPropertyChanging("Keys");
                this._Keys = StructuralObject.SetValidValue(value, true, "Keys");
                this.ReportPropertyChanged("Keys");
            }
        }
    }
}
