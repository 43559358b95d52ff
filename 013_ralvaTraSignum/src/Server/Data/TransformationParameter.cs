/*
 * Defines the persisted parameters of a transformation applied to one label within an exam. The
 * key is made of two parts, the label name and the exam id. The stored values are the
 * transformation id, the block size, the overlap and a non-nullable parameters string. The static
 * factory fills all six scalars through their setters, which report each change to the tracker.
 * The Label relation is exposed in two ways: Label gives the related entity, and LabelReference
 * gives the reference object that holds it. Both read from and write to the same relationship
 * manager entry.
 */
using System;
using System.ComponentModel;
using System.Data.Entity;
using System.Data.EntityClient;
using System.Data.Objects;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace ralvaTra.Signum.Server.Data
{
    [DataContract(IsReference = true)]
    [Serializable()]
    [EdmEntityTypeAttribute(NamespaceName="SignumFENVEZADataModel", Name="TransformationParameter")]
    public class TransformationParameter : EntityObject
    {
        /// <summary>
        /// Runs all six setters. A null parameters string throws from its setter. A null labelName
        /// can pass, because the key setter's equality check skips the null test while the field is
        /// still null.
        /// </summary>
        public static TransformationParameter CreateTransformationParameter(global::System.String labelName, global::System.Guid examId, global::System.Guid transformationId, global::System.Double blocksize, global::System.Double overlap, global::System.String parameters)
        {
            TransformationParameter transformationParameter = new TransformationParameter();
            transformationParameter.LabelName = labelName;
            transformationParameter.ExamId = examId;
            transformationParameter.TransformationId = transformationId;
            transformationParameter.Blocksize = blocksize;
            transformationParameter.Overlap = overlap;
            transformationParameter.Parameters = parameters;
            return transformationParameter;
        }

        private global::System.String _LabelName;
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String LabelName
        {
            get
            {
                return _LabelName;
            }
            set
            {
                // The equality check makes reassigning the same label a no-op. It also means a
                // null value is never validated while _LabelName is still null.
                if (_LabelName != value)
                {
                    ReportPropertyChanging("LabelName");
                    _LabelName = StructuralObject.SetValidValue(value, false, "LabelName");
                    ReportPropertyChanged("LabelName");
                }
            }
        }
    
        private global::System.Guid _ExamId;
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid ExamId
        {
            get
            {
                return _ExamId;
            }
            set
            {
                // ExamId is the second key part, so LabelName and ExamId together must be unique.
                // Equal values are skipped the same way as for the label.
                if (_ExamId != value)
                {
                    ReportPropertyChanging("ExamId");
                    _ExamId = StructuralObject.SetValidValue(value, "ExamId");
                    ReportPropertyChanged("ExamId");
                }
            }
        }
    
        private global::System.Guid _TransformationId;
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid TransformationId
        {
            get
            {
                return _TransformationId;
            }
            set
            {
                ReportPropertyChanging("TransformationId");
                _TransformationId = StructuralObject.SetValidValue(value, "TransformationId");
                ReportPropertyChanged("TransformationId");
            }
        }
    
        /// <summary>
        /// Blocksize and Overlap are stored as doubles with no range check here, so the caller
        /// decides what values are valid.
        /// </summary>
        private global::System.Double _Blocksize;
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Double Blocksize
        {
            get
            {
                return _Blocksize;
            }
            set
            {
                ReportPropertyChanging("Blocksize");
                _Blocksize = StructuralObject.SetValidValue(value, "Blocksize");
                ReportPropertyChanged("Blocksize");
            }
        }
    
        private global::System.Double _Overlap;
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Double Overlap
        {
            get
            {
                return _Overlap;
            }
            set
            {
                ReportPropertyChanging("Overlap");
                _Overlap = StructuralObject.SetValidValue(value, "Overlap");
                ReportPropertyChanged("Overlap");
            }
        }
    
        /// <summary>
        /// Parameters is stored as one required string, and passing false rejects null when it is
        /// assigned.
        /// </summary>
        private global::System.String _Parameters;
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String Parameters
        {
            get
            {
                return _Parameters;
            }
            set
            {
                ReportPropertyChanging("Parameters");
                _Parameters = StructuralObject.SetValidValue(value, false, "Parameters");
                ReportPropertyChanged("Parameters");
            }
        }
    
        /// <summary>
        /// Excluded from XML and SOAP serialization but included in DataContract output, like the
        /// other navigation properties in this model.
        /// </summary>
        [XmlIgnore]
        [SoapIgnore]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("SignumFENVEZADataModel", "FK_TransformationParameter_Label", "Label")]
        public Label Label
        {
            get
            {
                // Returns the entity currently held by the reference, which is null until the
                // related Label is attached or loaded. Assigning null through the setter clears
                // the relation.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Label>("SignumFENVEZADataModel.FK_TransformationParameter_Label", "Label").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Label>("SignumFENVEZADataModel.FK_TransformationParameter_Label", "Label").Value = value;
            }
        }
    
        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<Label> LabelReference
        {
            get
            {
                // Gives direct access to the reference object, for example to load the Label
                // explicitly or check whether it has been loaded.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Label>("SignumFENVEZADataModel.FK_TransformationParameter_Label", "Label");
            }
            set
            {
                // A null assignment is ignored; a non-null reference is attached as this entity's
                // Label reference.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<Label>("SignumFENVEZADataModel.FK_TransformationParameter_Label", "Label", value);
                }
            }
        }
    }
}
