/*
 * Maps a classification type for Entity Framework, keyed by ClassificationTypeId and carrying a
 * required Name. It reaches its TrainingSample entities through a navigation collection that the
 * relationship manager supplies on request, not through a stored field. Scalar setters follow the
 * usual order: Changing hook, change report, store, change report, Changed hook.
 */
using System;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace ralvaTra.Signum.MachineLearning.Data
{
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [EdmEntityTypeAttribute(NamespaceName="SVMModel", Name="ClassificationType")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public partial class ClassificationType : EntityObject
    {
        #region Factory Method

        /// <summary>
        /// Create a new ClassificationType object.
        /// </summary>
        /// <param name="classificationTypeId">Initial value of the ClassificationTypeId property.</param>
        /// <param name="name">Initial value of the Name property.</param>
        public static ClassificationType CreateClassificationType(global::System.Guid classificationTypeId, global::System.String name)
        {
            // Builds the entity through the setters, so name must not be null, because the Name
            // setter rejects null.
            ClassificationType classificationType = new ClassificationType();
            classificationType.ClassificationTypeId = classificationTypeId;
            classificationType.Name = name;
            return classificationType;
        }

        #endregion
        #region Primitive Properties
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid ClassificationTypeId
        {
            get
            {
                return _ClassificationTypeId;
            }
            set
            {
                // Equal keys short-circuit, so no change is reported when the same Guid is
                // assigned again.
                if (_ClassificationTypeId != value)
                {
                    OnClassificationTypeIdChanging(value);
                    ReportPropertyChanging("ClassificationTypeId");
                    _ClassificationTypeId = StructuralObject.SetValidValue(value, "ClassificationTypeId");
                    ReportPropertyChanged("ClassificationTypeId");
                    OnClassificationTypeIdChanged();
                }
            }
        }
        private global::System.Guid _ClassificationTypeId;
        partial void OnClassificationTypeIdChanging(global::System.Guid value);
        partial void OnClassificationTypeIdChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String Name
        {
            get
            {
                return _Name;
            }
            set
            {
                OnNameChanging(value);
                ReportPropertyChanging("Name");
                // The false argument marks Name as non-nullable: SetValidValue throws rather than
                // storing null, which matches IsNullable=false on the attribute.
                _Name = StructuralObject.SetValidValue(value, false, "Name");
                ReportPropertyChanged("Name");
                OnNameChanged();
            }
        }
        /// <summary>
        /// Backing field for Name; it stays null until the setter or the factory assigns it.
        /// </summary>
        private global::System.String _Name;
        partial void OnNameChanging(global::System.String value);
        partial void OnNameChanged();

        #endregion

        #region Navigation Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("SVMModel", "FK_TrainingSample_ClassificationType", "TrainingSample")]
        public EntityCollection<TrainingSample> TrainingSamples
        {
            get
            {
                // Looks the collection up by the qualified relationship name and the target role
                // name, which must match the association and end names in the model.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<TrainingSample>("SVMModel.FK_TrainingSample_ClassificationType", "TrainingSample");
            }
            set
            {
                // A null assignment is ignored and leaves the existing collection in place; a
                // non-null one is handed to InitializeRelatedCollection to become this end of the
                // relationship.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<TrainingSample>("SVMModel.FK_TrainingSample_ClassificationType", "TrainingSample", value);
                }
            }
        }

        #endregion
    }
}
