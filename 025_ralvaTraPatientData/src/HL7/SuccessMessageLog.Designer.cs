using System;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;

namespace ralvaTra.Patient.Data.HL7
{
    [Serializable]
    [EdmEntityType(NamespaceName = "ralvaTra.Patient.Data.HL7.MALinkModel", Name = "SuccessMessageLog")]
    [DataContract(IsReference = true)]
    public class SuccessMessageLog : EntityObject
    {
        public static SuccessMessageLog CreateSuccessMessageLog(global::System.String messageControlId,
                                                                global::System.Int32 messageType,
                                                                global::System.String externalServer,
                                                                global::System.Boolean outGoing)
        {
            var successMessageLog = new SuccessMessageLog
                                    {
                                        MessageControlId = messageControlId,
                                        MessageType = messageType,
                                        ExternalServer = externalServer,
                                        OutGoing = outGoing
                                    };
            return successMessageLog;
        }

        #region Primitive Properties

        [EdmScalarProperty(EntityKeyProperty = true, IsNullable = false)]
        [DataMember]
        public global::System.String MessageControlId
        {
            get { return _MessageControlId; }
            set
            {
                if (_MessageControlId != value)
                {
                    ReportPropertyChanging("MessageControlId");
                    _MessageControlId = StructuralObject.SetValidValue(value, false, "MessageControlId");
                    ReportPropertyChanged("MessageControlId");
                }
            }
        }

        private global::System.String _MessageControlId;

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public global::System.Int32 MessageType
        {
            get { return _MessageType; }
            set
            {
                ReportPropertyChanging("MessageType");
                _MessageType = StructuralObject.SetValidValue(value, "MessageType");
                ReportPropertyChanged("MessageType");
            }
        }

        private global::System.Int32 _MessageType;

        [EdmScalarProperty(EntityKeyProperty = true, IsNullable = false)]
        [DataMember]
        public global::System.String ExternalServer
        {
            get { return _ExternalServer; }
            set
            {
                if (_ExternalServer != value)
                {
                    ReportPropertyChanging("ExternalServer");
                    _ExternalServer = StructuralObject.SetValidValue(value, false, "ExternalServer");
                    ReportPropertyChanged("ExternalServer");
                }
            }
        }

        private global::System.String _ExternalServer;

        [EdmScalarProperty(EntityKeyProperty = true, IsNullable = false)]
        [DataMember]
        public global::System.Boolean OutGoing
        {
            get { return _OutGoing; }
            set
            {
                if (_OutGoing != value)
                {
                    ReportPropertyChanging("OutGoing");
                    _OutGoing = StructuralObject.SetValidValue(value, "OutGoing");
                    ReportPropertyChanged("OutGoing");
                }
            }
        }

        private global::System.Boolean _OutGoing;

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public Nullable<global::System.DateTime> DateInserted
        {
            get { return _DateInserted; }
            set
            {
                ReportPropertyChanging("DateInserted");
                _DateInserted = StructuralObject.SetValidValue(value, "DateInserted");
                ReportPropertyChanged("DateInserted");
            }
        }

        private Nullable<global::System.DateTime> _DateInserted;

        #endregion
    }
}
