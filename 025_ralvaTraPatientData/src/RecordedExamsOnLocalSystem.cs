/*
 * Maps a PatManModel entity whose only column is its Guid key ExamId, so each row records nothing
 * beyond that key. The static factory assigns the key through the property setter. That setter
 * passes the change to the Entity Framework change tracker through the EntityObject base.
 */
using System;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace ralvaTra.Patient.Data
{
    [EdmEntityTypeAttribute(NamespaceName="ralvaTra.Patient.Data.PatManModel", Name="RecordedExamsOnLocalSystem")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public class RecordedExamsOnLocalSystem : EntityObject
    {
        /// <summary>
        /// Create a new RecordedExamsOnLocalSystem object.
        /// </summary>
        /// <param name="examId">Initial value of the ExamId property.</param>
        public static RecordedExamsOnLocalSystem CreateRecordedExamsOnLocalSystem(global::System.Guid examId)
        {
            return new RecordedExamsOnLocalSystem {ExamId = examId};
        }
        #region Primitive Properties
        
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
                // The equality guard skips the changing and changed notifications when an equal
                // key is assigned again. For Guid values, SetValidValue runs no check and returns
                // the value as given.
                if (_ExamId != value)
                {
                    ReportPropertyChanging("ExamId");
                    _ExamId = StructuralObject.SetValidValue(value, "ExamId");
                    ReportPropertyChanged("ExamId");
                }
            }
        }
        #endregion
    
    }
}
