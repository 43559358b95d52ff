/*
 * Maps a classification row for Entity Framework, keyed jointly by ClassificationTypeId and
 * ProblemId, with an integer ClassificationIndex as its only other mapped value. Each mapped
 * setter runs the same sequence: the partial Changing hook, then ReportPropertyChanging so the
 * object context can note the old value, then the store, then ReportPropertyChanged, then the
 * partial Changed hook. Name and the command property sit outside the entity mapping and live only
 * in memory.
 */
using System;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;
using System.Windows.Input;
using System.Xml.Serialization;

namespace ralvaTra.Signum.MachineLearning.Data
{
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [EdmEntityTypeAttribute(NamespaceName="SVMModel", Name="Classification")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public partial class Classification : EntityObject
    {
        #region Factory Method

        /// <summary>
        /// Create a new Classification object.
        /// </summary>
        /// <param name="classificationTypeId">Initial value of the ClassificationTypeId property.</param>
        /// <param name="problemId">Initial value of the ProblemId property.</param>
        /// <param name="classificationIndex">Initial value of the ClassificationIndex property.</param>
        public static Classification CreateClassification(global::System.Guid classificationTypeId, global::System.Guid problemId, global::System.Int32 classificationIndex)
        {
            // Assigns through the setters rather than the fields, so a new object records each
            // value the same way a later edit would.
            Classification classification = new Classification();
            classification.ClassificationTypeId = classificationTypeId;
            classification.ProblemId = problemId;
            classification.ClassificationIndex = classificationIndex;
            return classification;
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
                // Key setters skip everything when the value is unchanged, so re-assigning the
                // same key raises no notifications and runs no hooks.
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
        /// <summary>
        /// Partial hooks; if no other part of this partial class implements them, calls to them do
        /// nothing.
        /// </summary>
        partial void OnClassificationTypeIdChanging(global::System.Guid value);
        partial void OnClassificationTypeIdChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid ProblemId
        {
            get
            {
                return _ProblemId;
            }
            set
            {
                if (_ProblemId != value)
                {
                    OnProblemIdChanging(value);
                    ReportPropertyChanging("ProblemId");
                    _ProblemId = StructuralObject.SetValidValue(value, "ProblemId");
                    ReportPropertyChanged("ProblemId");
                    OnProblemIdChanged();
                }
            }
        }
        private global::System.Guid _ProblemId;
        partial void OnProblemIdChanging(global::System.Guid value);
        partial void OnProblemIdChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 ClassificationIndex
        {
            get
            {
                return _ClassificationIndex;
            }
            // Unlike the key setters there is no equality check, so assigning the current index
            // still reports a change and runs both hooks.
            set
            {
                OnClassificationIndexChanging(value);
                ReportPropertyChanging("ClassificationIndex");
                _ClassificationIndex = StructuralObject.SetValidValue(value, "ClassificationIndex");
                ReportPropertyChanged("ClassificationIndex");
                OnClassificationIndexChanged();
            }
        }
        private global::System.Int32 _ClassificationIndex;
        partial void OnClassificationIndexChanging(global::System.Int32 value);
        partial void OnClassificationIndexChanged();

        #endregion
    
        /// <summary>
        /// Plain auto-property with no EdmScalarProperty or DataMember attribute, so it is neither
        /// stored through the entity mapping nor part of the data contract.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// XmlIgnore keeps the command out of XML serialization; like Name it is neither mapped nor
        /// a data member, so it exists only on this instance.
        /// </summary>
        [XmlIgnore]
        public ICommand RemoveUsedClassificationCommand { get; set; }
    }
}
