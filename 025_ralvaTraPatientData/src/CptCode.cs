/*
 * Maps a code entity keyed by an integer number, with an optional description and a link to
 * ExamPeriod entities. Scalar setters report changes to the Entity Framework change tracker. The
 * ExamPeriods collection is not kept in a field at all; it is fetched from the RelationshipManager
 * under the ExamPeriod2CptCode association each time it is read.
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
    [EdmEntityType(NamespaceName = "ralvaTra.Patient.Data.PatManModel", Name = "CptCode")]
    [DataContract(IsReference = true)]
    public class CptCode : EntityObject
    {
        private int _CptCodeNumber;
        private string _CptCodeDescription;
        /// <summary>
        /// Only the key is required, because the description is nullable and the ExamPeriods
        /// collection is supplied by the relationship manager when read.
        /// </summary>
        public static CptCode CreateCptCode(int cptCodeNumber)
        {
            return new CptCode() { CptCodeNumber = cptCodeNumber };
        }

        [EdmScalarProperty(EntityKeyProperty = true, IsNullable = false)]
        [DataMember]
        public int CptCodeNumber
        {
            get
            {
                return _CptCodeNumber;
            }
            set
            {
                if (_CptCodeNumber != value)
                {
                    this.ReportPropertyChanging("CptCodeNumber");
                    _CptCodeNumber = StructuralObject.SetValidValue(value, "CptCodeNumber");
                    this.ReportPropertyChanged("CptCodeNumber");
                }
            }
        }

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public string CptCodeDescription
        {
            get
            {
                return _CptCodeDescription;
            }
            set
            {
                this.ReportPropertyChanging("CptCodeDescription");
                _CptCodeDescription = StructuralObject.SetValidValue(value, true, "CptCodeDescription");
                this.ReportPropertyChanged("CptCodeDescription");
            }
        }

        /// <summary>
        /// XmlIgnore and SoapIgnore keep the collection out of XML and SOAP serialization, while
        /// DataMember still includes it in data-contract serialization, where IsReference on the
        /// class handles references back to this object.
        /// </summary>
        [XmlIgnore]
        [SoapIgnore]
        [DataMember]
        [EdmRelationshipNavigationProperty("ralvaTra.Patient.Data.PatManModel", "ExamPeriod2CptCode", "ExamPeriod")]
        public EntityCollection<ExamPeriod> ExamPeriods
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<ExamPeriod>("ralvaTra.Patient.Data.PatManModel.ExamPeriod2CptCode", "ExamPeriod");
            }
            set
            {
                // A null assignment is ignored, leaving the current collection in place; a
                // non-null one is handed to the relationship manager under the same association
                // and role names the getter uses.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<ExamPeriod>("ralvaTra.Patient.Data.PatManModel.ExamPeriod2CptCode", "ExamPeriod", value);
                }
            }
        }
    }
}
