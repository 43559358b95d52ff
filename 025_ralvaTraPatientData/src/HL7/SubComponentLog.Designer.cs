using System;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;

namespace ralvaTra.Patient.Data.HL7
{
    [Serializable]
    [EdmEntityType(NamespaceName = "ralvaTra.Patient.Data.HL7.MALinkModel", Name = "SubComponentLog")]
    [DataContract(IsReference = true)]
    public class SubComponentLog : EntityObject
    {
        public static SubComponentLog CreateSubComponentLog(
            global::System.Int64 componentLogId,
            global::System.Int64 segmentLogId,
            global::System.Int32 componentTypeId,
            global::System.Int32 mainCompositeId,
            global::System.Int32 lastCompositeId,
            global::System.Int32 parentIndex,
            global::System.Int32 childIndex,
            global::System.Int32 grandChildIndex,
            global::System.Int32 compositeLevel,
            global::System.String value)
        {
            var subComponentLog = new SubComponentLog
                                  {
                                      ComponentLogId = componentLogId,
                                      SegmentLogId = segmentLogId,
                                      ComponentTypeId = componentTypeId,
                                      MainCompositeId = mainCompositeId,
                                      LastCompositeId = lastCompositeId,
                                      ParentIndex = parentIndex,
                                      ChildIndex = childIndex,
                                      GrandChildIndex = grandChildIndex,
                                      CompositeLevel = compositeLevel,
                                      Value = value
                                  };
            return subComponentLog;
        }

        #region Primitive Properties

        [EdmScalarProperty(EntityKeyProperty = true, IsNullable = false)]
        [DataMember]
        public global::System.Int64 ComponentLogId
        {
            get { return _ComponentLogId; }
            set
            {
                if (_ComponentLogId != value)
                {
                    ReportPropertyChanging("ComponentLogId");
                    _ComponentLogId = StructuralObject.SetValidValue(value, "ComponentLogId");
                    ReportPropertyChanged("ComponentLogId");
                }
            }
        }

        private global::System.Int64 _ComponentLogId;

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public global::System.Int64 SegmentLogId
        {
            get { return _SegmentLogId; }
            set
            {
                ReportPropertyChanging("SegmentLogId");
                _SegmentLogId = StructuralObject.SetValidValue(value, "SegmentLogId");
                ReportPropertyChanged("SegmentLogId");
            }
        }

        private global::System.Int64 _SegmentLogId;

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public global::System.Int32 ComponentTypeId
        {
            get { return _ComponentTypeId; }
            set
            {
                ReportPropertyChanging("ComponentTypeId");
                _ComponentTypeId = StructuralObject.SetValidValue(value, "ComponentTypeId");
                ReportPropertyChanged("ComponentTypeId");
            }
        }

        private global::System.Int32 _ComponentTypeId;

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public global::System.Int32 MainCompositeId
        {
            get { return _MainCompositeId; }
            set
            {
                ReportPropertyChanging("MainCompositeId");
                _MainCompositeId = StructuralObject.SetValidValue(value, "MainCompositeId");
                ReportPropertyChanged("MainCompositeId");
            }
        }

        private global::System.Int32 _MainCompositeId;

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public global::System.Int32 LastCompositeId
        {
            get { return _LastCompositeId; }
            set
            {
                ReportPropertyChanging("LastCompositeId");
                _LastCompositeId = StructuralObject.SetValidValue(value, "LastCompositeId");
                ReportPropertyChanged("LastCompositeId");
            }
        }

        private global::System.Int32 _LastCompositeId;

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public global::System.Int32 ParentIndex
        {
            get { return _ParentIndex; }
            set
            {
                ReportPropertyChanging("ParentIndex");
                _ParentIndex = StructuralObject.SetValidValue(value, "ParentIndex");
                ReportPropertyChanged("ParentIndex");
            }
        }

        private global::System.Int32 _ParentIndex;

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public global::System.Int32 ChildIndex
        {
            get { return _ChildIndex; }
            set
            {
                ReportPropertyChanging("ChildIndex");
                _ChildIndex = StructuralObject.SetValidValue(value, "ChildIndex");
                ReportPropertyChanged("ChildIndex");
            }
        }

        private global::System.Int32 _ChildIndex;

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public global::System.Int32 GrandChildIndex
        {
            get { return _GrandChildIndex; }
            set
            {
                ReportPropertyChanging("GrandChildIndex");
                _GrandChildIndex = StructuralObject.SetValidValue(value, "GrandChildIndex");
                ReportPropertyChanged("GrandChildIndex");
            }
        }

        private global::System.Int32 _GrandChildIndex;

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public global::System.Int32 CompositeLevel
        {
            get { return _CompositeLevel; }
            set
            {
                ReportPropertyChanging("CompositeLevel");
                _CompositeLevel = StructuralObject.SetValidValue(value, "CompositeLevel");
                ReportPropertyChanged("CompositeLevel");
            }
        }

        private global::System.Int32 _CompositeLevel;

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public global::System.String Value
        {
            get { return _Value; }
            set
            {
                ReportPropertyChanging("Value");
                _Value = StructuralObject.SetValidValue(value, false /* isNullable */, "Value");
                ReportPropertyChanged("Value");
            }
        }

        private global::System.String _Value;

        #endregion
    }
}
