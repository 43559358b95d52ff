/*
 * Defines the persisted record for a segment. A segment ties a data block to a start and stop data
 * id and to an exam. The segment id is the only entity key. The static factory fills all five
 * scalars through their setters. Each setter wraps the write in change-tracker notifications, so
 * Entity Framework sees every assignment, including ones that don't change the value. No relations
 * are declared.
 */
using System;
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
    [EdmEntityTypeAttribute(NamespaceName="SignumFENVEZADataModel", Name="Segment")]
    public class Segment : EntityObject
    {
        /// <summary>
        /// Every property is a non-nullable value type, so no argument can be rejected as null
        /// here; the values are stored exactly as given.
        /// </summary>
        public static Segment CreateSegment(global::System.Guid segmentId, global::System.Guid datablockId, global::System.Int32 startDataId, global::System.Int32 stopDataId, global::System.Guid examId)
        {
            Segment segment = new Segment();
            segment.SegmentId = segmentId;
            segment.DatablockId = datablockId;
            segment.StartDataId = startDataId;
            segment.StopDataId = stopDataId;
            segment.ExamId = examId;
            return segment;
        }

        private global::System.Guid _SegmentId;
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid SegmentId
        {
            get
            {
                return _SegmentId;
            }
            set
            {
                // Only the key setter skips equal values. Reassigning the same SegmentId is a
                // no-op and does not raise change notifications on a tracked entity.
                if (_SegmentId != value)
                {
                    ReportPropertyChanging("SegmentId");
                    _SegmentId = StructuralObject.SetValidValue(value, "SegmentId");
                    ReportPropertyChanged("SegmentId");
                }
            }
        }
    
        private global::System.Guid _DatablockId;
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid DatablockId
        {
            get
            {
                return _DatablockId;
            }
            set
            {
                ReportPropertyChanging("DatablockId");
                _DatablockId = StructuralObject.SetValidValue(value, "DatablockId");
                ReportPropertyChanged("DatablockId");
            }
        }
    
        /// <summary>
        /// StartDataId and StopDataId are plain Int32 values. No ordering between them is enforced
        /// here, so a start greater than the stop is stored as given.
        /// </summary>
        private global::System.Int32 _StartDataId;
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 StartDataId
        {
            get
            {
                return _StartDataId;
            }
            set
            {
                ReportPropertyChanging("StartDataId");
                _StartDataId = StructuralObject.SetValidValue(value, "StartDataId");
                ReportPropertyChanged("StartDataId");
            }
        }
    
        private global::System.Int32 _StopDataId;
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 StopDataId
        {
            get
            {
                return _StopDataId;
            }
            set
            {
                ReportPropertyChanging("StopDataId");
                _StopDataId = StructuralObject.SetValidValue(value, "StopDataId");
                ReportPropertyChanged("StopDataId");
            }
        }
    
        /// <summary>
        /// ExamId is not part of the key and, unlike SegmentId, is reported as changed even when
        /// the same value is assigned again.
        /// </summary>
        private global::System.Guid _ExamId;
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid ExamId
        {
            get
            {
                return _ExamId;
            }
            set
            {
                ReportPropertyChanging("ExamId");
                _ExamId = StructuralObject.SetValidValue(value, "ExamId");
                ReportPropertyChanged("ExamId");
            }
        }
    }
}
