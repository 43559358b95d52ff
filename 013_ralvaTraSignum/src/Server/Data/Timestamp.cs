/*
 * Defines the persisted record for a timestamp. It places a point by data block, data id and
 * sample column, and ties it to a context and an analysis session. The timestamp id is the entity
 * key. The static factory fills all six scalars through their setters. Each setter brackets the
 * write with change-tracker notifications. The entity declares no navigation properties, so the
 * related rows are reached only through these raw ids.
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
    [EdmEntityTypeAttribute(NamespaceName="SignumFENVEZADataModel", Name="Timestamp")]
    public class Timestamp : EntityObject
    {
        /// <summary>
        /// All six parameters are non-nullable value types, and each one is routed through its
        /// setter, so change tracking sees the initial values.
        /// </summary>
        public static Timestamp CreateTimestamp(global::System.Guid timestampId, global::System.Guid datablockId, global::System.Int32 dataId, global::System.Int16 sampleColumn, global::System.Guid contextId, global::System.Guid analysisSessionId)
        {
            Timestamp timestamp = new Timestamp();
            timestamp.TimestampId = timestampId;
            timestamp.DatablockId = datablockId;
            timestamp.DataId = dataId;
            timestamp.SampleColumn = sampleColumn;
            timestamp.ContextId = contextId;
            timestamp.AnalysisSessionId = analysisSessionId;
            return timestamp;
        }

        private global::System.Guid _TimestampId;
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid TimestampId
        {
            get
            {
                return _TimestampId;
            }
            set
            {
                // The equality check means assigning the current key again changes nothing and
                // sends no notification.
                if (_TimestampId != value)
                {
                    ReportPropertyChanging("TimestampId");
                    _TimestampId = StructuralObject.SetValidValue(value, "TimestampId");
                    ReportPropertyChanged("TimestampId");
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
        /// DataId is stored next to DatablockId. No check here ties the data id to the block or
        /// limits its range.
        /// </summary>
        private global::System.Int32 _DataId;
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 DataId
        {
            get
            {
                return _DataId;
            }
            set
            {
                ReportPropertyChanging("DataId");
                _DataId = StructuralObject.SetValidValue(value, "DataId");
                ReportPropertyChanged("DataId");
            }
        }
    
        /// <summary>
        /// SampleColumn is an Int16, so callers must fit the column into -32768 to 32767.
        /// Converting a larger int needs an explicit cast, which wraps silently in an unchecked
        /// context.
        /// </summary>
        private global::System.Int16 _SampleColumn;
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int16 SampleColumn
        {
            get
            {
                return _SampleColumn;
            }
            set
            {
                ReportPropertyChanging("SampleColumn");
                _SampleColumn = StructuralObject.SetValidValue(value, "SampleColumn");
                ReportPropertyChanged("SampleColumn");
            }
        }
    
        private global::System.Guid _ContextId;
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid ContextId
        {
            get
            {
                return _ContextId;
            }
            set
            {
                ReportPropertyChanging("ContextId");
                _ContextId = StructuralObject.SetValidValue(value, "ContextId");
                ReportPropertyChanged("ContextId");
            }
        }
    
        /// <summary>
        /// AnalysisSessionId and ContextId are both required Guids, and neither is reported only on
        /// change; every assignment raises notifications.
        /// </summary>
        private global::System.Guid _AnalysisSessionId;
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid AnalysisSessionId
        {
            get
            {
                return _AnalysisSessionId;
            }
            set
            {
                ReportPropertyChanging("AnalysisSessionId");
                _AnalysisSessionId = StructuralObject.SetValidValue(value, "AnalysisSessionId");
                ReportPropertyChanged("AnalysisSessionId");
            }
        }
    }
}
