using System;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;

namespace ralvaTra.Patient.Data.HL7
{
    [Serializable]
    [EdmEntityType(NamespaceName = "ralvaTra.Patient.Data.HL7.MALinkModel", Name = "SupportedLogView")]
    [DataContract(IsReference = true)]
    public class SupportedLogView : EntityObject
    {
        public static SupportedLogView CreateSupportedLogView(
            global::System.Int64 messageLogId,
            global::System.String value,
            global::System.Int64 segmentLogId,
            global::System.Guid activeSubComponentId,
            global::System.Int32 parentIndex,
            global::System.Int32 childIndex,
            global::System.Boolean incoming,
            global::System.Int32 componentTypeId)
        {
            var supportedLogView = new SupportedLogView
                                   {
                                       MessageLogId = messageLogId,
                                       Value = value,
                                       SegmentLogId = segmentLogId,
                                       ActiveSubComponentId = activeSubComponentId,
                                       ParentIndex = parentIndex,
                                       ChildIndex = childIndex,
                                       Incoming = incoming,
                                       ComponentTypeId = componentTypeId
                                   };
            return supportedLogView;
        }

        #region Primitive Properties

        [EdmScalarProperty(EntityKeyProperty = true, IsNullable = false)]
        [DataMember]
        public global::System.Int64 MessageLogId
        {
            get { return _MessageLogId; }
            set
            {
                if (_MessageLogId != value)
                {
                    ReportPropertyChanging("MessageLogId");
                    _MessageLogId = StructuralObject.SetValidValue(value, "MessageLogId");
                    ReportPropertyChanged("MessageLogId");
                }
            }
        }

        private global::System.Int64 _MessageLogId;

        [EdmScalarProperty(EntityKeyProperty = true, IsNullable = false)]
        [DataMember]
        public global::System.String Value
        {
            get { return _Value; }
            set
            {
                if (_Value != value)
                {
                    ReportPropertyChanging("Value");
                    _Value = StructuralObject.SetValidValue(value, false, "Value");
                    ReportPropertyChanged("Value");
                }
            }
        }

        private global::System.String _Value;

        [EdmScalarProperty(EntityKeyProperty = true, IsNullable = false)]
        [DataMember]
        public global::System.Int64 SegmentLogId
        {
            get { return _SegmentLogId; }
            set
            {
                if (_SegmentLogId != value)
                {
                    ReportPropertyChanging("SegmentLogId");
                    _SegmentLogId = StructuralObject.SetValidValue(value, "SegmentLogId");
                    ReportPropertyChanged("SegmentLogId");
                }
            }
        }

        private global::System.Int64 _SegmentLogId;

        [EdmScalarProperty(EntityKeyProperty = true, IsNullable = false)]
        [DataMember]
        public global::System.Guid ActiveSubComponentId
        {
            get { return _ActiveSubComponentId; }
            set
            {
                if (_ActiveSubComponentId != value)
                {
                    ReportPropertyChanging("ActiveSubComponentId");
                    _ActiveSubComponentId = StructuralObject.SetValidValue(value, "ActiveSubComponentId");
                    ReportPropertyChanged("ActiveSubComponentId");
                }
            }
        }

        private global::System.Guid _ActiveSubComponentId;

        [EdmScalarProperty(EntityKeyProperty = true, IsNullable = false)]
        [DataMember]
        public global::System.Int32 ParentIndex
        {
            get { return _ParentIndex; }
            set
            {
                if (_ParentIndex != value)
                {
                    ReportPropertyChanging("ParentIndex");
                    _ParentIndex = StructuralObject.SetValidValue(value, "ParentIndex");
                    ReportPropertyChanged("ParentIndex");
                }
            }
        }

        private global::System.Int32 _ParentIndex;

        [EdmScalarProperty(EntityKeyProperty = true, IsNullable = false)]
        [DataMember]
        public global::System.Int32 ChildIndex
        {
            get { return _ChildIndex; }
            set
            {
                if (_ChildIndex != value)
                {
                    ReportPropertyChanging("ChildIndex");
                    _ChildIndex = StructuralObject.SetValidValue(value, "ChildIndex");
                    ReportPropertyChanged("ChildIndex");
                }
            }
        }

        private global::System.Int32 _ChildIndex;

        [EdmScalarProperty(EntityKeyProperty = true, IsNullable = false)]
        [DataMember]
        public global::System.Boolean Incoming
        {
            get { return _Incoming; }
            set
            {
                if (_Incoming != value)
                {
                    ReportPropertyChanging("Incoming");
                    _Incoming = StructuralObject.SetValidValue(value, "Incoming");
                    ReportPropertyChanged("Incoming");
                }
            }
        }

        private global::System.Boolean _Incoming;

        [EdmScalarProperty(EntityKeyProperty = true, IsNullable = false)]
        [DataMember]
        public global::System.Int32 ComponentTypeId
        {
            get { return _ComponentTypeId; }
            set
            {
                if (_ComponentTypeId != value)
                {
                    ReportPropertyChanging("ComponentTypeId");
                    _ComponentTypeId = StructuralObject.SetValidValue(value, "ComponentTypeId");
                    ReportPropertyChanged("ComponentTypeId");
                }
            }
        }

        private global::System.Int32 _ComponentTypeId;

        #endregion
    }
}
