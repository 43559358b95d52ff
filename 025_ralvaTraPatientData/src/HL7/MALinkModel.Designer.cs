using System;

namespace ralvaTra.Patient.Data.HL7
{
    #region Entities
    
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    [global::System.Serializable()]
    [global::System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName=@"ralvaTra.Patient.Data.HL7.MALinkModel", Name=@"MessageLog")]
    public partial class MessageLog : global::System.Data.Objects.DataClasses.EntityObject
    {
        #region Factory Method
    
        /// <summary>
        /// Create a new MessageLog object.
        /// </summary>
        /// <param name="messageLogId">Initial value of the MessageLogId property.</param>
        /// <param name="hL7Version">Initial value of the HL7Version property.</param>
        /// <param name="dateInserted">Initial value of the DateInserted property.</param>
        /// <param name="messageControlId">Initial value of the MessageControlId property.</param>
        /// <param name="messageTypeId">Initial value of the MessageTypeId property.</param>
        /// <param name="eventTypeId">Initial value of the EventTypeId property.</param>
        /// <param name="trySendAck">Initial value of the TrySendAck property.</param>
        public static MessageLog CreateMessageLog(global::System.Int64 messageLogId, global::System.String hL7Version, global::System.DateTime dateInserted, global::System.String messageControlId, global::System.Int32 messageTypeId, global::System.Int32 eventTypeId, global::System.Boolean trySendAck)
        {
            MessageLog messageLog = new MessageLog();
            messageLog.MessageLogId = messageLogId;
            messageLog.HL7Version = hL7Version;
            messageLog.DateInserted = dateInserted;
            messageLog.MessageControlId = messageControlId;
            messageLog.MessageTypeId = messageTypeId;
            messageLog.EventTypeId = eventTypeId;
            messageLog.TrySendAck = trySendAck;
            return messageLog;
        }

        #endregion

        #region Primitive Properties
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Int64 MessageLogId
        {
            get
            {
                return _MessageLogId;
            }
            set
            {
                if (_MessageLogId != value)
                {
                    OnMessageLogIdChanging(value);
                    ReportPropertyChanging("MessageLogId");
                    _MessageLogId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "MessageLogId");
                    ReportPropertyChanged("MessageLogId");
                    OnMessageLogIdChanged();
                }
            }
        }
        private global::System.Int64 _MessageLogId;
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String HL7Version
        {
            get
            {
                return _HL7Version;
            }
            set
            {
                OnHL7VersionChanging(value);
                ReportPropertyChanging("HL7Version");
                _HL7Version = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false, "HL7Version");
                ReportPropertyChanged("HL7Version");
                OnHL7VersionChanged();
            }
        }
        private global::System.String _HL7Version;
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.DateTime DateInserted
        {
            get
            {
                return _DateInserted;
            }
            set
            {
                OnDateInsertedChanging(value);
                ReportPropertyChanging("DateInserted");
                _DateInserted = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "DateInserted");
                ReportPropertyChanged("DateInserted");
                OnDateInsertedChanged();
            }
        }
        private global::System.DateTime _DateInserted;
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String MessageControlId
        {
            get
            {
                return _MessageControlId;
            }
            set
            {
                OnMessageControlIdChanging(value);
                ReportPropertyChanging("MessageControlId");
                _MessageControlId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false, "MessageControlId");
                ReportPropertyChanged("MessageControlId");
                OnMessageControlIdChanged();
            }
        }
        private global::System.String _MessageControlId;
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Int32 MessageTypeId
        {
            get
            {
                return _MessageTypeId;
            }
            set
            {
                OnMessageTypeIdChanging(value);
                ReportPropertyChanging("MessageTypeId");
                _MessageTypeId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "MessageTypeId");
                ReportPropertyChanged("MessageTypeId");
                OnMessageTypeIdChanged();
            }
        }
        private global::System.Int32 _MessageTypeId;
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Int32 EventTypeId
        {
            get
            {
                return _EventTypeId;
            }
            set
            {
                OnEventTypeIdChanging(value);
                ReportPropertyChanging("EventTypeId");
                _EventTypeId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "EventTypeId");
                ReportPropertyChanged("EventTypeId");
                OnEventTypeIdChanged();
            }
        }
        private global::System.Int32 _EventTypeId;
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String SendingApp
        {
            get
            {
                return _SendingApp;
            }
            set
            {
                OnSendingAppChanging(value);
                ReportPropertyChanging("SendingApp");
                _SendingApp = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, true, "SendingApp");
                ReportPropertyChanged("SendingApp");
                OnSendingAppChanged();
            }
        }
        private global::System.String _SendingApp;
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public Nullable<global::System.Boolean> Production
        {
            get
            {
                return _Production;
            }
            set
            {
                OnProductionChanging(value);
                ReportPropertyChanging("Production");
                _Production = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "Production");
                ReportPropertyChanged("Production");
                OnProductionChanged();
            }
        }
        private Nullable<global::System.Boolean> _Production;
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String AckMessage
        {
            get
            {
                return _AckMessage;
            }
            set
            {
                OnAckMessageChanging(value);
                ReportPropertyChanging("AckMessage");
                _AckMessage = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, true, "AckMessage");
                ReportPropertyChanged("AckMessage");
                OnAckMessageChanged();
            }
        }
        private global::System.String _AckMessage;
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String MessageUnparsed
        {
            get
            {
                return _MessageUnparsed;
            }
            set
            {
                OnMessageUnparsedChanging(value);
                ReportPropertyChanging("MessageUnparsed");
                _MessageUnparsed = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, true, "MessageUnparsed");
                ReportPropertyChanged("MessageUnparsed");
                OnMessageUnparsedChanged();
            }
        }
        private global::System.String _MessageUnparsed;
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public Nullable<global::System.Int32> NumerOfRetries
        {
            get
            {
                return _NumerOfRetries;
            }
            set
            {
                OnNumerOfRetriesChanging(value);
                ReportPropertyChanging("NumerOfRetries");
                _NumerOfRetries = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "NumerOfRetries");
                ReportPropertyChanged("NumerOfRetries");
                OnNumerOfRetriesChanged();
            }
        }
        private Nullable<global::System.Int32> _NumerOfRetries;
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public Nullable<global::System.DateTime> LastTry
        {
            get
            {
                return _LastTry;
            }
            set
            {
                OnLastTryChanging(value);
                ReportPropertyChanging("LastTry");
                _LastTry = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "LastTry");
                ReportPropertyChanged("LastTry");
                OnLastTryChanged();
            }
        }
        private Nullable<global::System.DateTime> _LastTry;
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public Nullable<global::System.Guid> ErrorTypeId
        {
            get
            {
                return _ErrorTypeId;
            }
            set
            {
                OnErrorTypeIdChanging(value);
                ReportPropertyChanging("ErrorTypeId");
                _ErrorTypeId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "ErrorTypeId");
                ReportPropertyChanged("ErrorTypeId");
                OnErrorTypeIdChanged();
            }
        }
        private Nullable<global::System.Guid> _ErrorTypeId;
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String ErrorDescription
        {
            get
            {
                return _ErrorDescription;
            }
            set
            {
                OnErrorDescriptionChanging(value);
                ReportPropertyChanging("ErrorDescription");
                _ErrorDescription = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, true, "ErrorDescription");
                ReportPropertyChanged("ErrorDescription");
                OnErrorDescriptionChanged();
            }
        }
        private global::System.String _ErrorDescription;
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Boolean TrySendAck
        {
            get
            {
                return _TrySendAck;
            }
            set
            {
                OnTrySendAckChanging(value);
                ReportPropertyChanging("TrySendAck");
                _TrySendAck = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "TrySendAck");
                ReportPropertyChanged("TrySendAck");
                OnTrySendAckChanged();
            }
        }
        private global::System.Boolean _TrySendAck;
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public Nullable<global::System.Boolean> Incoming
        {
            get
            {
                return _Incoming;
            }
            set
            {
                OnIncomingChanging(value);
                ReportPropertyChanging("Incoming");
                _Incoming = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "Incoming");
                ReportPropertyChanged("Incoming");
                OnIncomingChanged();
            }
        }
        private Nullable<global::System.Boolean> _Incoming;
    
        #endregion

    
        #region Partial Methods
    
        partial void OnMessageLogIdChanging(global::System.Int64 value);
        partial void OnMessageLogIdChanged();
        partial void OnHL7VersionChanging(global::System.String value);
        partial void OnHL7VersionChanged();
        partial void OnDateInsertedChanging(global::System.DateTime value);
        partial void OnDateInsertedChanged();
        partial void OnMessageControlIdChanging(global::System.String value);
        partial void OnMessageControlIdChanged();
        partial void OnMessageTypeIdChanging(global::System.Int32 value);
        partial void OnMessageTypeIdChanged();
        partial void OnEventTypeIdChanging(global::System.Int32 value);
        partial void OnEventTypeIdChanged();
        partial void OnSendingAppChanging(global::System.String value);
        partial void OnSendingAppChanged();
        partial void OnProductionChanging(Nullable<global::System.Boolean> value);
        partial void OnProductionChanged();
        partial void OnAckMessageChanging(global::System.String value);
        partial void OnAckMessageChanged();
        partial void OnMessageUnparsedChanging(global::System.String value);
        partial void OnMessageUnparsedChanged();
        partial void OnNumerOfRetriesChanging(Nullable<global::System.Int32> value);
        partial void OnNumerOfRetriesChanged();
        partial void OnLastTryChanging(Nullable<global::System.DateTime> value);
        partial void OnLastTryChanged();
        partial void OnErrorTypeIdChanging(Nullable<global::System.Guid> value);
        partial void OnErrorTypeIdChanged();
        partial void OnErrorDescriptionChanging(global::System.String value);
        partial void OnErrorDescriptionChanged();
        partial void OnTrySendAckChanging(global::System.Boolean value);
        partial void OnTrySendAckChanged();
        partial void OnIncomingChanging(Nullable<global::System.Boolean> value);
        partial void OnIncomingChanged();

        #endregion

    }
    
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    [global::System.Serializable()]
    [global::System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName=@"ralvaTra.Patient.Data.HL7.MALinkModel", Name=@"MessageToSegment")]
    public partial class MessageToSegment : global::System.Data.Objects.DataClasses.EntityObject
    {
        #region Factory Method
    
        /// <summary>
        /// Create a new MessageToSegment object.
        /// </summary>
        /// <param name="messageTypeId">Initial value of the MessageTypeId property.</param>
        /// <param name="segmentTypeId">Initial value of the SegmentTypeId property.</param>
        /// <param name="required">Initial value of the Required property.</param>
        /// <param name="repetable">Initial value of the Repetable property.</param>
        public static MessageToSegment CreateMessageToSegment(global::System.Int32 messageTypeId, global::System.Int32 segmentTypeId, global::System.Boolean required, global::System.Boolean repetable)
        {
            MessageToSegment messageToSegment = new MessageToSegment();
            messageToSegment.MessageTypeId = messageTypeId;
            messageToSegment.SegmentTypeId = segmentTypeId;
            messageToSegment.Required = required;
            messageToSegment.Repetable = repetable;
            return messageToSegment;
        }

        #endregion

        #region Primitive Properties
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Int32 MessageTypeId
        {
            get
            {
                return _MessageTypeId;
            }
            set
            {
                if (_MessageTypeId != value)
                {
                    OnMessageTypeIdChanging(value);
                    ReportPropertyChanging("MessageTypeId");
                    _MessageTypeId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "MessageTypeId");
                    ReportPropertyChanged("MessageTypeId");
                    OnMessageTypeIdChanged();
                }
            }
        }
        private global::System.Int32 _MessageTypeId;
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Int32 SegmentTypeId
        {
            get
            {
                return _SegmentTypeId;
            }
            set
            {
                if (_SegmentTypeId != value)
                {
                    OnSegmentTypeIdChanging(value);
                    ReportPropertyChanging("SegmentTypeId");
                    _SegmentTypeId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "SegmentTypeId");
                    ReportPropertyChanged("SegmentTypeId");
                    OnSegmentTypeIdChanged();
                }
            }
        }
        private global::System.Int32 _SegmentTypeId;
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Boolean Required
        {
            get
            {
                return _Required;
            }
            set
            {
                OnRequiredChanging(value);
                ReportPropertyChanging("Required");
                _Required = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "Required");
                ReportPropertyChanged("Required");
                OnRequiredChanged();
            }
        }
        private global::System.Boolean _Required;
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Boolean Repetable
        {
            get
            {
                return _Repetable;
            }
            set
            {
                OnRepetableChanging(value);
                ReportPropertyChanging("Repetable");
                _Repetable = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "Repetable");
                ReportPropertyChanged("Repetable");
                OnRepetableChanged();
            }
        }
        private global::System.Boolean _Repetable;
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public Nullable<global::System.Int32> MessageTypeIndex
        {
            get
            {
                return _MessageTypeIndex;
            }
            set
            {
                OnMessageTypeIndexChanging(value);
                ReportPropertyChanging("MessageTypeIndex");
                _MessageTypeIndex = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "MessageTypeIndex");
                ReportPropertyChanged("MessageTypeIndex");
                OnMessageTypeIndexChanged();
            }
        }
        private Nullable<global::System.Int32> _MessageTypeIndex;

        #endregion

        #region Navigation Properties
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        [global::System.Xml.Serialization.SoapIgnoreAttribute()]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("ralvaTra.Patient.Data.HL7.MALinkModel", "FK_MessageToSegment_tblMessageType", "MessageType")]
        public global::ralvaTra.Patient.Data.HL7.MessageType MessageType
        {
            get
            {
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<global::ralvaTra.Patient.Data.HL7.MessageType>("ralvaTra.Patient.Data.HL7.MALinkModel.FK_MessageToSegment_tblMessageType", "MessageType").Value;
            }
            set
            {
                ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<global::ralvaTra.Patient.Data.HL7.MessageType>("ralvaTra.Patient.Data.HL7.MALinkModel.FK_MessageToSegment_tblMessageType", "MessageType").Value = value;
            }
        }
        /// <summary>
        /// Gets or sets a reference to the related 'MessageType' EntityObject. Note that this property exists only to help with binding using EDM properties; you must still add the related MessageType to the related entity set.
        /// </summary>
        [global::System.ComponentModel.Browsable(false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Data.Objects.DataClasses.EntityReference<global::ralvaTra.Patient.Data.HL7.MessageType> MessageTypeReference
        {
            get
            {
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<global::ralvaTra.Patient.Data.HL7.MessageType>("ralvaTra.Patient.Data.HL7.MALinkModel.FK_MessageToSegment_tblMessageType", "MessageType");
            }
            set
            {
                if ((value != null))
                {
                    ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<global::ralvaTra.Patient.Data.HL7.MessageType>("ralvaTra.Patient.Data.HL7.MALinkModel.FK_MessageToSegment_tblMessageType", "MessageType", value);
                }
            }
        }

        #endregion

    
        #region Partial Methods
    
        partial void OnMessageTypeIdChanging(global::System.Int32 value);
        partial void OnMessageTypeIdChanged();
        partial void OnSegmentTypeIdChanging(global::System.Int32 value);
        partial void OnSegmentTypeIdChanged();
        partial void OnRequiredChanging(global::System.Boolean value);
        partial void OnRequiredChanged();
        partial void OnRepetableChanging(global::System.Boolean value);
        partial void OnRepetableChanged();
        partial void OnMessageTypeIndexChanging(Nullable<global::System.Int32> value);
        partial void OnMessageTypeIndexChanged();

        #endregion

    }
    
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    [global::System.Serializable()]
    [global::System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName=@"ralvaTra.Patient.Data.HL7.MALinkModel", Name=@"MessageType")]
    public partial class MessageType : global::System.Data.Objects.DataClasses.EntityObject
    {
        #region Factory Method
    
        /// <summary>
        /// Create a new MessageType object.
        /// </summary>
        /// <param name="messageTypeId">Initial value of the MessageTypeId property.</param>
        /// <param name="name">Initial value of the Name property.</param>
        /// <param name="description">Initial value of the Description property.</param>
        /// <param name="incoming">Initial value of the Incoming property.</param>
        /// <param name="outgoing">Initial value of the Outgoing property.</param>
        public static MessageType CreateMessageType(global::System.Int32 messageTypeId, global::System.String name, global::System.String description, global::System.Boolean incoming, global::System.Boolean outgoing)
        {
            MessageType messageType = new MessageType();
            messageType.MessageTypeId = messageTypeId;
            messageType.Name = name;
            messageType.Description = description;
            messageType.Incoming = incoming;
            messageType.Outgoing = outgoing;
            return messageType;
        }

        #endregion

        #region Primitive Properties
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Int32 MessageTypeId
        {
            get
            {
                return _MessageTypeId;
            }
            set
            {
                if (_MessageTypeId != value)
                {
                    OnMessageTypeIdChanging(value);
                    ReportPropertyChanging("MessageTypeId");
                    _MessageTypeId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "MessageTypeId");
                    ReportPropertyChanged("MessageTypeId");
                    OnMessageTypeIdChanged();
                }
            }
        }
        private global::System.Int32 _MessageTypeId;
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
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
                _Name = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false, "Name");
                ReportPropertyChanged("Name");
                OnNameChanged();
            }
        }
        private global::System.String _Name;
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String Description
        {
            get
            {
                return _Description;
            }
            set
            {
                OnDescriptionChanging(value);
                ReportPropertyChanging("Description");
                _Description = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false, "Description");
                ReportPropertyChanged("Description");
                OnDescriptionChanged();
            }
        }
        private global::System.String _Description;
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Boolean Incoming
        {
            get
            {
                return _Incoming;
            }
            set
            {
                OnIncomingChanging(value);
                ReportPropertyChanging("Incoming");
                _Incoming = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "Incoming");
                ReportPropertyChanged("Incoming");
                OnIncomingChanged();
            }
        }
        private global::System.Boolean _Incoming;
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Boolean Outgoing
        {
            get
            {
                return _Outgoing;
            }
            set
            {
                OnOutgoingChanging(value);
                ReportPropertyChanging("Outgoing");
                _Outgoing = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "Outgoing");
                ReportPropertyChanged("Outgoing");
                OnOutgoingChanged();
            }
        }
        private global::System.Boolean _Outgoing;
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String MessageControlId
        {
            get
            {
                return _MessageControlId;
            }
            set
            {
                OnMessageControlIdChanging(value);
                ReportPropertyChanging("MessageControlId");
                _MessageControlId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, true, "MessageControlId");
                ReportPropertyChanged("MessageControlId");
                OnMessageControlIdChanged();
            }
        }
        private global::System.String _MessageControlId;

        #endregion

        #region Navigation Properties
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        [global::System.Xml.Serialization.SoapIgnoreAttribute()]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("ralvaTra.Patient.Data.HL7.MALinkModel", "FK_tblMessage_tblMessageType", "MessageLog")]
        public global::System.Data.Objects.DataClasses.EntityCollection<global::ralvaTra.Patient.Data.HL7.MessageLog> MessageLogs
        {
            get
            {
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<global::ralvaTra.Patient.Data.HL7.MessageLog>("ralvaTra.Patient.Data.HL7.MALinkModel.FK_tblMessage_tblMessageType", "MessageLog");
            }
            set
            {
                if ((value != null))
                {
                    ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<global::ralvaTra.Patient.Data.HL7.MessageLog>("ralvaTra.Patient.Data.HL7.MALinkModel.FK_tblMessage_tblMessageType", "MessageLog", value);
                }
            }
        }

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        [global::System.Xml.Serialization.SoapIgnoreAttribute()]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("ralvaTra.Patient.Data.HL7.MALinkModel", "FK_OutMessages_MessageType", "OutMessage")]
        public global::System.Data.Objects.DataClasses.EntityCollection<global::ralvaTra.Patient.Data.HL7.OutMessage> OutMessages
        {
            get
            {
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<global::ralvaTra.Patient.Data.HL7.OutMessage>("ralvaTra.Patient.Data.HL7.MALinkModel.FK_OutMessages_MessageType", "OutMessage");
            }
            set
            {
                if ((value != null))
                {
                    ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<global::ralvaTra.Patient.Data.HL7.OutMessage>("ralvaTra.Patient.Data.HL7.MALinkModel.FK_OutMessages_MessageType", "OutMessage", value);
                }
            }
        }

        #endregion

    
        #region Partial Methods
    
        partial void OnMessageTypeIdChanging(global::System.Int32 value);
        partial void OnMessageTypeIdChanged();
        partial void OnNameChanging(global::System.String value);
        partial void OnNameChanged();
        partial void OnDescriptionChanging(global::System.String value);
        partial void OnDescriptionChanged();
        partial void OnIncomingChanging(global::System.Boolean value);
        partial void OnIncomingChanged();
        partial void OnOutgoingChanging(global::System.Boolean value);
        partial void OnOutgoingChanged();
        partial void OnMessageControlIdChanging(global::System.String value);
        partial void OnMessageControlIdChanged();

        #endregion

    }
    
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    [global::System.Serializable()]
    [global::System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName=@"ralvaTra.Patient.Data.HL7.MALinkModel", Name=@"MessageTypeToEventType")]
    public partial class MessageTypeToEventType : global::System.Data.Objects.DataClasses.EntityObject
    {
        #region Factory Method
    
        /// <summary>
        /// Create a new MessageTypeToEventType object.
        /// </summary>
        /// <param name="uniqueMessageTypeId">Initial value of the UniqueMessageTypeId property.</param>
        /// <param name="messageTypeId">Initial value of the MessageTypeId property.</param>
        /// <param name="eventTypeId">Initial value of the EventTypeId property.</param>
        public static MessageTypeToEventType CreateMessageTypeToEventType(global::System.Int32 uniqueMessageTypeId, global::System.Int32 messageTypeId, global::System.Int32 eventTypeId)
        {
            MessageTypeToEventType messageTypeToEventType = new MessageTypeToEventType();
            messageTypeToEventType.UniqueMessageTypeId = uniqueMessageTypeId;
            messageTypeToEventType.MessageTypeId = messageTypeId;
            messageTypeToEventType.EventTypeId = eventTypeId;
            return messageTypeToEventType;
        }

        #endregion

        #region Primitive Properties
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Int32 UniqueMessageTypeId
        {
            get
            {
                return _UniqueMessageTypeId;
            }
            set
            {
                if (_UniqueMessageTypeId != value)
                {
                    OnUniqueMessageTypeIdChanging(value);
                    ReportPropertyChanging("UniqueMessageTypeId");
                    _UniqueMessageTypeId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "UniqueMessageTypeId");
                    ReportPropertyChanged("UniqueMessageTypeId");
                    OnUniqueMessageTypeIdChanged();
                }
            }
        }
        private global::System.Int32 _UniqueMessageTypeId;
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Int32 MessageTypeId
        {
            get
            {
                return _MessageTypeId;
            }
            set
            {
                OnMessageTypeIdChanging(value);
                ReportPropertyChanging("MessageTypeId");
                _MessageTypeId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "MessageTypeId");
                ReportPropertyChanged("MessageTypeId");
                OnMessageTypeIdChanged();
            }
        }
        private global::System.Int32 _MessageTypeId;
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Int32 EventTypeId
        {
            get
            {
                return _EventTypeId;
            }
            set
            {
                OnEventTypeIdChanging(value);
                ReportPropertyChanging("EventTypeId");
                _EventTypeId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "EventTypeId");
                ReportPropertyChanged("EventTypeId");
                OnEventTypeIdChanged();
            }
        }
        private global::System.Int32 _EventTypeId;

        #endregion

        #region Navigation Properties
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        [global::System.Xml.Serialization.SoapIgnoreAttribute()]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("ralvaTra.Patient.Data.HL7.MALinkModel", "FK_tblMessageTypeToEventType_tblMessageType", "MessageType")]
        public global::ralvaTra.Patient.Data.HL7.MessageType MessageType
        {
            get
            {
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<global::ralvaTra.Patient.Data.HL7.MessageType>("ralvaTra.Patient.Data.HL7.MALinkModel.FK_tblMessageTypeToEventType_tblMessageType", "MessageType").Value;
            }
            set
            {
                ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<global::ralvaTra.Patient.Data.HL7.MessageType>("ralvaTra.Patient.Data.HL7.MALinkModel.FK_tblMessageTypeToEventType_tblMessageType", "MessageType").Value = value;
            }
        }
        /// <summary>
        /// Gets or sets a reference to the related 'MessageType' EntityObject. Note that this property exists only to help with binding using EDM properties; you must still add the related MessageType to the related entity set.
        /// </summary>
        [global::System.ComponentModel.Browsable(false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Data.Objects.DataClasses.EntityReference<global::ralvaTra.Patient.Data.HL7.MessageType> MessageTypeReference
        {
            get
            {
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<global::ralvaTra.Patient.Data.HL7.MessageType>("ralvaTra.Patient.Data.HL7.MALinkModel.FK_tblMessageTypeToEventType_tblMessageType", "MessageType");
            }
            set
            {
                if ((value != null))
                {
                    ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<global::ralvaTra.Patient.Data.HL7.MessageType>("ralvaTra.Patient.Data.HL7.MALinkModel.FK_tblMessageTypeToEventType_tblMessageType", "MessageType", value);
                }
            }
        }

        #endregion

    
        #region Partial Methods
    
        partial void OnUniqueMessageTypeIdChanging(global::System.Int32 value);
        partial void OnUniqueMessageTypeIdChanged();
        partial void OnMessageTypeIdChanging(global::System.Int32 value);
        partial void OnMessageTypeIdChanged();
        partial void OnEventTypeIdChanging(global::System.Int32 value);
        partial void OnEventTypeIdChanged();

        #endregion

    }
    
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    [global::System.Serializable()]
    [global::System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName=@"ralvaTra.Patient.Data.HL7.MALinkModel", Name=@"Misc")]
    public partial class Misc : global::System.Data.Objects.DataClasses.EntityObject
    {
        #region Factory Method
    
        /// <summary>
        /// Create a new Misc object.
        /// </summary>
        /// <param name="miscId">Initial value of the MiscId property.</param>
        /// <param name="name">Initial value of the Name property.</param>
        /// <param name="value">Initial value of the Value property.</param>
        /// <param name="lastChanged">Initial value of the LastChanged property.</param>
        public static Misc CreateMisc(global::System.Guid miscId, global::System.String name, global::System.String value, global::System.DateTime lastChanged)
        {
            Misc misc = new Misc();
            misc.MiscId = miscId;
            misc.Name = name;
            misc.Value = value;
            misc.LastChanged = lastChanged;
            return misc;
        }

        #endregion

        #region Primitive Properties
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Guid MiscId
        {
            get
            {
                return _MiscId;
            }
            set
            {
                if (_MiscId != value)
                {
                    OnMiscIdChanging(value);
                    ReportPropertyChanging("MiscId");
                    _MiscId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "MiscId");
                    ReportPropertyChanged("MiscId");
                    OnMiscIdChanged();
                }
            }
        }
        private global::System.Guid _MiscId;
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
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
                _Name = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false, "Name");
                ReportPropertyChanged("Name");
                OnNameChanged();
            }
        }
        private global::System.String _Name;
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String Value
        {
            get
            {
                return _Value;
            }
            set
            {
                OnValueChanging(value);
                ReportPropertyChanging("Value");
                _Value = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false, "Value");
                ReportPropertyChanged("Value");
                OnValueChanged();
            }
        }
        private global::System.String _Value;
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String Description
        {
            get
            {
                return _Description;
            }
            set
            {
                OnDescriptionChanging(value);
                ReportPropertyChanging("Description");
                _Description = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, true, "Description");
                ReportPropertyChanged("Description");
                OnDescriptionChanged();
            }
        }
        private global::System.String _Description;
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.DateTime LastChanged
        {
            get
            {
                return _LastChanged;
            }
            set
            {
                OnLastChangedChanging(value);
                ReportPropertyChanging("LastChanged");
                _LastChanged = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "LastChanged");
                ReportPropertyChanged("LastChanged");
                OnLastChangedChanged();
            }
        }
        private global::System.DateTime _LastChanged;

        #endregion

    
        #region Partial Methods
    
        partial void OnMiscIdChanging(global::System.Guid value);
        partial void OnMiscIdChanged();
        partial void OnNameChanging(global::System.String value);
        partial void OnNameChanged();
        partial void OnValueChanging(global::System.String value);
        partial void OnValueChanged();
        partial void OnDescriptionChanging(global::System.String value);
        partial void OnDescriptionChanged();
        partial void OnLastChangedChanging(global::System.DateTime value);
        partial void OnLastChangedChanged();

        #endregion

    }

    #endregion

    
}
