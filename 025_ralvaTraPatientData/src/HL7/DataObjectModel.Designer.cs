namespace ralvaTra.Patient.Data.HL7
{
    using System;
    using System.Linq;
    
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [global::System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="ralvaTra.Patient.Data.HL7.MALinkModel", Name="DefTable")]
    [Serializable()]
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    public class DefTable : global::System.Data.Objects.DataClasses.EntityObject
    {
        #region Factory Method
        
        /// <summary>
        /// Create a new DefTable object.
        /// </summary>
        /// <param name="defTableId">Initial value of the DefTableId property.</param>
        /// <param name="attributeValue">Initial value of the AttributeValue property.</param>
        public static DefTable CreateDefTable(global::System.Int32 defTableId, global::System.String attributeValue)
        {
            DefTable defTable = new DefTable();
            defTable.DefTableId = defTableId;
            defTable.AttributeValue = attributeValue;
            return defTable;
        }

        #endregion

        #region Primitive Properties
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Int32 DefTableId
        {
            get
            {
                return _DefTableId;
            }
            set
            {
                if (_DefTableId != value)
                {
                    this.ReportPropertyChanging("DefTableId");
                    _DefTableId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "DefTableId");
                    this.ReportPropertyChanged("DefTableId");
                }
            }
        }
        private global::System.Int32 _DefTableId;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String AttributeValue
        {
            get
            {
                return _AttributeValue;
            }
            set
            {
                if (_AttributeValue != value)
                {
                    this.ReportPropertyChanging("AttributeValue");
                    _AttributeValue = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false, "AttributeValue");
                    this.ReportPropertyChanged("AttributeValue");
                }
            }
        }
        private global::System.String _AttributeValue;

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
                this.ReportPropertyChanging("Description");
                _Description = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, true, "Description");
                this.ReportPropertyChanged("Description");
            }
        }
        private global::System.String _Description;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String Explanation
        {
            get
            {
                return _Explanation;
            }
            set
            {
                this.ReportPropertyChanging("Explanation");
                _Explanation = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, true, "Explanation");
                this.ReportPropertyChanged("Explanation");
            }
        }
        private global::System.String _Explanation;

        #endregion

    
    }
    
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [global::System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="ralvaTra.Patient.Data.HL7.MALinkModel", Name="DefTableType")]
    [Serializable()]
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    public class DefTableType : global::System.Data.Objects.DataClasses.EntityObject
    {
        #region Factory Method
        
        /// <summary>
        /// Create a new DefTableType object.
        /// </summary>
        /// <param name="defTableId">Initial value of the DefTableId property.</param>
        /// <param name="description">Initial value of the Description property.</param>
        public static DefTableType CreateDefTableType(global::System.Int32 defTableId, global::System.String description)
        {
            DefTableType defTableType = new DefTableType();
            defTableType.DefTableId = defTableId;
            defTableType.Description = description;
            return defTableType;
        }

        #endregion

        #region Primitive Properties
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Int32 DefTableId
        {
            get
            {
                return _DefTableId;
            }
            set
            {
                if (_DefTableId != value)
                {
                    this.ReportPropertyChanging("DefTableId");
                    _DefTableId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "DefTableId");
                    this.ReportPropertyChanged("DefTableId");
                }
            }
        }
        private global::System.Int32 _DefTableId;
    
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
                this.ReportPropertyChanging("Description");
                _Description = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false, "Description");
                this.ReportPropertyChanged("Description");
            }
        }
        private global::System.String _Description;

        #endregion

    
    }
    
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [global::System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="ralvaTra.Patient.Data.HL7.MALinkModel", Name="ErrorLog")]
    [Serializable()]
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    public class ErrorLog : global::System.Data.Objects.DataClasses.EntityObject
    {
        #region Factory Method
        
        /// <summary>
        /// Create a new ErrorLog object.
        /// </summary>
        /// <param name="errorIndex">Initial value of the ErrorIndex property.</param>
        /// <param name="errorDescription">Initial value of the ErrorDescription property.</param>
        /// <param name="dateTime">Initial value of the DateTime property.</param>
        public static ErrorLog CreateErrorLog(global::System.Int32 errorIndex, global::System.String errorDescription, global::System.DateTime dateTime)
        {
            ErrorLog errorLog = new ErrorLog();
            errorLog.ErrorIndex = errorIndex;
            errorLog.ErrorDescription = errorDescription;
            errorLog.DateTime = dateTime;
            return errorLog;
        }

        #endregion

        #region Primitive Properties
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Int32 ErrorIndex
        {
            get
            {
                return _ErrorIndex;
            }
            set
            {
                if (_ErrorIndex != value)
                {
                    this.ReportPropertyChanging("ErrorIndex");
                    _ErrorIndex = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "ErrorIndex");
                    this.ReportPropertyChanged("ErrorIndex");
                }
            }
        }
        private global::System.Int32 _ErrorIndex;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String ErrorDescription
        {
            get
            {
                return _ErrorDescription;
            }
            set
            {
                this.ReportPropertyChanging("ErrorDescription");
                _ErrorDescription = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false, "ErrorDescription");
                this.ReportPropertyChanged("ErrorDescription");
            }
        }
        private global::System.String _ErrorDescription;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.DateTime DateTime
        {
            get
            {
                return _DateTime;
            }
            set
            {
                this.ReportPropertyChanging("DateTime");
                _DateTime = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "DateTime");
                this.ReportPropertyChanged("DateTime");
            }
        }
        private global::System.DateTime _DateTime;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String UserName
        {
            get
            {
                return _UserName;
            }
            set
            {
                this.ReportPropertyChanging("UserName");
                _UserName = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, true, "UserName");
                this.ReportPropertyChanged("UserName");
            }
        }
        private global::System.String _UserName;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String StackTrace
        {
            get
            {
                return _StackTrace;
            }
            set
            {
                this.ReportPropertyChanging("StackTrace");
                _StackTrace = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, true, "StackTrace");
                this.ReportPropertyChanged("StackTrace");
            }
        }
        private global::System.String _StackTrace;
    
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
                this.ReportPropertyChanging("ErrorTypeId");
                _ErrorTypeId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "ErrorTypeId");
                this.ReportPropertyChanged("ErrorTypeId");
            }
        }
        private Nullable<global::System.Guid> _ErrorTypeId;

        #endregion

    
    }
    
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [global::System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="ralvaTra.Patient.Data.HL7.MALinkModel", Name="ErrorType")]
    [Serializable()]
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    public class ErrorType : global::System.Data.Objects.DataClasses.EntityObject
    {
        #region Factory Method
        
        /// <summary>
        /// Create a new ErrorType object.
        /// </summary>
        /// <param name="errorTypeId">Initial value of the ErrorTypeId property.</param>
        /// <param name="name">Initial value of the Name property.</param>
        /// <param name="description">Initial value of the Description property.</param>
        public static ErrorType CreateErrorType(global::System.Guid errorTypeId, global::System.String name, global::System.String description)
        {
            ErrorType errorType = new ErrorType();
            errorType.ErrorTypeId = errorTypeId;
            errorType.Name = name;
            errorType.Description = description;
            return errorType;
        }

        #endregion

        #region Primitive Properties
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Guid ErrorTypeId
        {
            get
            {
                return _ErrorTypeId;
            }
            set
            {
                if (_ErrorTypeId != value)
                {
                    this.ReportPropertyChanging("ErrorTypeId");
                    _ErrorTypeId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "ErrorTypeId");
                    this.ReportPropertyChanged("ErrorTypeId");
                }
            }
        }
        private global::System.Guid _ErrorTypeId;
    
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
                this.ReportPropertyChanging("Name");
                _Name = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false, "Name");
                this.ReportPropertyChanged("Name");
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
                this.ReportPropertyChanging("Description");
                _Description = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false, "Description");
                this.ReportPropertyChanged("Description");
            }
        }
        private global::System.String _Description;

        #endregion

        #region Navigation Properties

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        [global::System.Xml.Serialization.SoapIgnoreAttribute()]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("ralvaTra.Patient.Data.HL7.MALinkModel", "FK_OutMessages_ErrorType", "OutMessage")]
        public global::System.Data.Objects.DataClasses.EntityCollection<OutMessage> OutMessages
        {
            get
            {
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<OutMessage>("ralvaTra.Patient.Data.HL7.MALinkModel.FK_OutMessages_ErrorType", "OutMessage");
            }
            set
            {
                if ((value != null))
                {
                    ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<OutMessage>("ralvaTra.Patient.Data.HL7.MALinkModel.FK_OutMessages_ErrorType", "OutMessage", value);
                }
            }
        }

        #endregion

    
    }
    
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [global::System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="ralvaTra.Patient.Data.HL7.MALinkModel", Name="EventType")]
    [Serializable()]
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    public class EventType : global::System.Data.Objects.DataClasses.EntityObject
    {
        #region Factory Method
        
        /// <summary>
        /// Create a new EventType object.
        /// </summary>
        /// <param name="eventTypeId">Initial value of the EventTypeId property.</param>
        /// <param name="name">Initial value of the Name property.</param>
        /// <param name="eventDescriptin">Initial value of the EventDescriptin property.</param>
        public static EventType CreateEventType(global::System.Int32 eventTypeId, global::System.String name, global::System.String eventDescriptin)
        {
            EventType eventType = new EventType();
            eventType.EventTypeId = eventTypeId;
            eventType.Name = name;
            eventType.EventDescriptin = eventDescriptin;
            return eventType;
        }

        #endregion

        #region Primitive Properties
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Int32 EventTypeId
        {
            get
            {
                return _EventTypeId;
            }
            set
            {
                if (_EventTypeId != value)
                {
                    this.ReportPropertyChanging("EventTypeId");
                    _EventTypeId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "EventTypeId");
                    this.ReportPropertyChanged("EventTypeId");
                }
            }
        }
        private global::System.Int32 _EventTypeId;
    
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
                this.ReportPropertyChanging("Name");
                _Name = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false, "Name");
                this.ReportPropertyChanged("Name");
            }
        }
        private global::System.String _Name;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String EventDescriptin
        {
            get
            {
                return _EventDescriptin;
            }
            set
            {
                this.ReportPropertyChanging("EventDescriptin");
                _EventDescriptin = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false, "EventDescriptin");
                this.ReportPropertyChanged("EventDescriptin");
            }
        }
        private global::System.String _EventDescriptin;

        #endregion

        #region Navigation Properties

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        [global::System.Xml.Serialization.SoapIgnoreAttribute()]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("ralvaTra.Patient.Data.HL7.MALinkModel", "FK_OutMessages_EventType", "OutMessage")]
        public global::System.Data.Objects.DataClasses.EntityCollection<OutMessage> OutMessages
        {
            get
            {
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<OutMessage>("ralvaTra.Patient.Data.HL7.MALinkModel.FK_OutMessages_EventType", "OutMessage");
            }
            set
            {
                if ((value != null))
                {
                    ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<OutMessage>("ralvaTra.Patient.Data.HL7.MALinkModel.FK_OutMessages_EventType", "OutMessage", value);
                }
            }
        }

        #endregion

    
    }
    
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [global::System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="ralvaTra.Patient.Data.HL7.MALinkModel", Name="HL7Server")]
    [Serializable()]
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    public partial class HL7Server : global::System.Data.Objects.DataClasses.EntityObject
    {
        #region Factory Method
        
        /// <summary>
        /// Create a new HL7Server object.
        /// </summary>
        /// <param name="serverId">Initial value of the ServerId property.</param>
        /// <param name="ipAddress">Initial value of the IpAddress property.</param>
        /// <param name="port">Initial value of the Port property.</param>
        /// <param name="serverName">Initial value of the ServerName property.</param>
        /// <param name="acknowledgementMSH15">Initial value of the AcknowledgementMSH15 property.</param>
        /// <param name="lastChanged">Initial value of the LastChanged property.</param>
        public static HL7Server CreateHL7Server(global::System.Guid serverId, global::System.String ipAddress, global::System.Int32 port, global::System.String serverName, global::System.Int32 acknowledgementMSH15, global::System.DateTime lastChanged)
        {
            HL7Server hL7Server = new HL7Server();
            hL7Server.ServerId = serverId;
            hL7Server.IpAddress = ipAddress;
            hL7Server.Port = port;
            hL7Server.ServerName = serverName;
            hL7Server.AcknowledgementMSH15 = acknowledgementMSH15;
            hL7Server.LastChanged = lastChanged;
            return hL7Server;
        }

        #endregion

        #region Primitive Properties
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Guid ServerId
        {
            get
            {
                return _ServerId;
            }
            set
            {
                if (_ServerId != value)
                {
                    this.ReportPropertyChanging("ServerId");
                    _ServerId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "ServerId");
                    this.ReportPropertyChanged("ServerId");
                }
            }
        }
        private global::System.Guid _ServerId;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String IpAddress
        {
            get
            {
                return _IpAddress;
            }
            set
            {
                this.ReportPropertyChanging("IpAddress");
                _IpAddress = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false, "IpAddress");
                this.ReportPropertyChanged("IpAddress");
            }
        }
        private global::System.String _IpAddress;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Int32 Port
        {
            get
            {
                return _Port;
            }
            set
            {
                this.ReportPropertyChanging("Port");
                _Port = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "Port");
                this.ReportPropertyChanged("Port");
            }
        }
        private global::System.Int32 _Port;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String ServerName
        {
            get
            {
                return _ServerName;
            }
            set
            {
                this.ReportPropertyChanging("ServerName");
                _ServerName = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false, "ServerName");
                this.ReportPropertyChanged("ServerName");
            }
        }
        private global::System.String _ServerName;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Int32 AcknowledgementMSH15
        {
            get
            {
                return _AcknowledgementMSH15;
            }
            set
            {
                this.ReportPropertyChanging("AcknowledgementMSH15");
                _AcknowledgementMSH15 = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "AcknowledgementMSH15");
                this.ReportPropertyChanged("AcknowledgementMSH15");
            }
        }
        private global::System.Int32 _AcknowledgementMSH15;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public Nullable<global::System.Int32> TimeOut
        {
            get
            {
                return _TimeOut;
            }
            set
            {
                this.ReportPropertyChanging("TimeOut");
                _TimeOut = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "TimeOut");
                this.ReportPropertyChanged("TimeOut");
            }
        }
        private Nullable<global::System.Int32> _TimeOut;
    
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
                this.ReportPropertyChanging("LastChanged");
                _LastChanged = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "LastChanged");
                this.ReportPropertyChanged("LastChanged");
            }
        }
        private global::System.DateTime _LastChanged;

        #endregion

        #region Navigation Properties

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        [global::System.Xml.Serialization.SoapIgnoreAttribute()]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("ralvaTra.Patient.Data.HL7.MALinkModel", "HL7ServerToMessageType", "MessageType")]
        public global::System.Data.Objects.DataClasses.EntityCollection<MessageType> MessageTypes
        {
            get
            {
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<MessageType>("ralvaTra.Patient.Data.HL7.MALinkModel.HL7ServerToMessageType", "MessageType");
            }
            set
            {
                if ((value != null))
                {
                    ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<MessageType>("ralvaTra.Patient.Data.HL7.MALinkModel.HL7ServerToMessageType", "MessageType", value);
                }
            }
        }

        #endregion

        #region Code for dummy "ViewModel"

        public string PortNumber
        {
            get
            {
                return Port.ToString();
            }
            set
            {
                int port;
                Port = int.TryParse(value, out port) ? port : -1;
            }
        }
        public string SupportedMessageTypes => MessageTypes == null ? "" : MessageTypes.Aggregate(new System.Text.StringBuilder(), (sb, m) => sb.Append((sb.Length > 0 ? ", " : "") + m.Name.Trim())).ToString();
        public bool Occupied { get; set; }

        #endregion
    }
    
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [global::System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="ralvaTra.Patient.Data.HL7.MALinkModel", Name="LogToSimpleView")]
    [Serializable()]
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    public class LogToSimpleView : global::System.Data.Objects.DataClasses.EntityObject
    {
        #region Factory Method
        
        /// <summary>
        /// Create a new LogToSimpleView object.
        /// </summary>
        /// <param name="messageLogId">Initial value of the MessageLogId property.</param>
        /// <param name="simpleFieldId">Initial value of the SimpleFieldId property.</param>
        /// <param name="simpleField">Initial value of the SimpleField property.</param>
        /// <param name="value">Initial value of the Value property.</param>
        /// <param name="segmentLogId">Initial value of the SegmentLogId property.</param>
        /// <param name="activeSubComponentId">Initial value of the ActiveSubComponentId property.</param>
        /// <param name="parentIndex">Initial value of the ParentIndex property.</param>
        /// <param name="childIndex">Initial value of the ChildIndex property.</param>
        /// <param name="incoming">Initial value of the Incoming property.</param>
        /// <param name="componentLogId">Initial value of the ComponentLogId property.</param>
        /// <param name="componentTypeId">Initial value of the ComponentTypeId property.</param>
        /// <param name="activeComponentId">Initial value of the ActiveComponentId property.</param>
        public static LogToSimpleView CreateLogToSimpleView(global::System.Int64 messageLogId, global::System.Int32 simpleFieldId, global::System.String simpleField, global::System.String value, global::System.Int64 segmentLogId, global::System.Guid activeSubComponentId, global::System.Int32 parentIndex, global::System.Int32 childIndex, global::System.Boolean incoming, global::System.Int64 componentLogId, global::System.Int32 componentTypeId, global::System.Guid activeComponentId)
        {
            LogToSimpleView logToSimpleView = new LogToSimpleView();
            logToSimpleView.MessageLogId = messageLogId;
            logToSimpleView.SimpleFieldId = simpleFieldId;
            logToSimpleView.SimpleField = simpleField;
            logToSimpleView.Value = value;
            logToSimpleView.SegmentLogId = segmentLogId;
            logToSimpleView.ActiveSubComponentId = activeSubComponentId;
            logToSimpleView.ParentIndex = parentIndex;
            logToSimpleView.ChildIndex = childIndex;
            logToSimpleView.Incoming = incoming;
            logToSimpleView.ComponentLogId = componentLogId;
            logToSimpleView.ComponentTypeId = componentTypeId;
            logToSimpleView.ActiveComponentId = activeComponentId;
            return logToSimpleView;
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
                    this.ReportPropertyChanging("MessageLogId");
                    _MessageLogId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "MessageLogId");
                    this.ReportPropertyChanged("MessageLogId");
                }
            }
        }
        private global::System.Int64 _MessageLogId;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Int32 SimpleFieldId
        {
            get
            {
                return _SimpleFieldId;
            }
            set
            {
                if (_SimpleFieldId != value)
                {
                    this.ReportPropertyChanging("SimpleFieldId");
                    _SimpleFieldId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "SimpleFieldId");
                    this.ReportPropertyChanged("SimpleFieldId");
                }
            }
        }
        private global::System.Int32 _SimpleFieldId;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String SimpleField
        {
            get
            {
                return _SimpleField;
            }
            set
            {
                if (_SimpleField != value)
                {
                    this.ReportPropertyChanging("SimpleField");
                    _SimpleField = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false, "SimpleField");
                    this.ReportPropertyChanged("SimpleField");
                }
            }
        }
        private global::System.String _SimpleField;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String Value
        {
            get
            {
                return _Value;
            }
            set
            {
                if (_Value != value)
                {
                    this.ReportPropertyChanging("Value");
                    _Value = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false, "Value");
                    this.ReportPropertyChanged("Value");
                }
            }
        }
        private global::System.String _Value;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Int64 SegmentLogId
        {
            get
            {
                return _SegmentLogId;
            }
            set
            {
                if (_SegmentLogId != value)
                {
                    this.ReportPropertyChanging("SegmentLogId");
                    _SegmentLogId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "SegmentLogId");
                    this.ReportPropertyChanged("SegmentLogId");
                }
            }
        }
        private global::System.Int64 _SegmentLogId;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Guid ActiveSubComponentId
        {
            get
            {
                return _ActiveSubComponentId;
            }
            set
            {
                if (_ActiveSubComponentId != value)
                {
                    this.ReportPropertyChanging("ActiveSubComponentId");
                    _ActiveSubComponentId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "ActiveSubComponentId");
                    this.ReportPropertyChanged("ActiveSubComponentId");
                }
            }
        }
        private global::System.Guid _ActiveSubComponentId;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Int32 ParentIndex
        {
            get
            {
                return _ParentIndex;
            }
            set
            {
                if (_ParentIndex != value)
                {
                    this.ReportPropertyChanging("ParentIndex");
                    _ParentIndex = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "ParentIndex");
                    this.ReportPropertyChanged("ParentIndex");
                }
            }
        }
        private global::System.Int32 _ParentIndex;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Int32 ChildIndex
        {
            get
            {
                return _ChildIndex;
            }
            set
            {
                if (_ChildIndex != value)
                {
                    this.ReportPropertyChanging("ChildIndex");
                    _ChildIndex = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "ChildIndex");
                    this.ReportPropertyChanged("ChildIndex");
                }
            }
        }
        private global::System.Int32 _ChildIndex;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Boolean Incoming
        {
            get
            {
                return _Incoming;
            }
            set
            {
                if (_Incoming != value)
                {
                    this.ReportPropertyChanging("Incoming");
                    _Incoming = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "Incoming");
                    this.ReportPropertyChanged("Incoming");
                }
            }
        }
        private global::System.Boolean _Incoming;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Int64 ComponentLogId
        {
            get
            {
                return _ComponentLogId;
            }
            set
            {
                if (_ComponentLogId != value)
                {
                    this.ReportPropertyChanging("ComponentLogId");
                    _ComponentLogId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "ComponentLogId");
                    this.ReportPropertyChanged("ComponentLogId");
                }
            }
        }
        private global::System.Int64 _ComponentLogId;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Int32 ComponentTypeId
        {
            get
            {
                return _ComponentTypeId;
            }
            set
            {
                if (_ComponentTypeId != value)
                {
                    this.ReportPropertyChanging("ComponentTypeId");
                    _ComponentTypeId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "ComponentTypeId");
                    this.ReportPropertyChanged("ComponentTypeId");
                }
            }
        }
        private global::System.Int32 _ComponentTypeId;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Guid ActiveComponentId
        {
            get
            {
                return _ActiveComponentId;
            }
            set
            {
                if (_ActiveComponentId != value)
                {
                    this.ReportPropertyChanging("ActiveComponentId");
                    _ActiveComponentId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "ActiveComponentId");
                    this.ReportPropertyChanged("ActiveComponentId");
                }
            }
        }
        private global::System.Guid _ActiveComponentId;

        #endregion

    
    }
}
