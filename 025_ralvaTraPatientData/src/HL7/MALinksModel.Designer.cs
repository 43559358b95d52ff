using System;
using System.ComponentModel;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace ralvaTra.Patient.Data.HL7
{
  #region Entities

  /// <summary>
  /// No Metadata Documentation available.
  /// </summary>
  [EdmEntityTypeAttribute(NamespaceName="ralvaTra.Patient.Data.HL7.MALinkModel", Name="OutMessage")]
  [Serializable()]
  [DataContractAttribute(IsReference=true)]
  public class OutMessage : EntityObject
  {
    #region Factory Method

    /// <summary>
    /// Create a new OutMessage object.
    /// </summary>
    /// <param name="messageId">Initial value of the MessageId property.</param>
    /// <param name="hL7Version">Initial value of the HL7Version property.</param>
    /// <param name="dateInserted">Initial value of the DateInserted property.</param>
    /// <param name="messageControlId">Initial value of the MessageControlId property.</param>
    /// <param name="messageTypeId">Initial value of the MessageTypeId property.</param>
    /// <param name="eventTypeId">Initial value of the EventTypeId property.</param>
    /// <param name="receiveApp">Initial value of the ReceiveApp property.</param>
    /// <param name="parseError">Initial value of the ParseError property.</param>
    public static OutMessage CreateOutMessage(global::System.Int64 messageId, global::System.String hL7Version, global::System.DateTime dateInserted, global::System.String messageControlId, global::System.Int32 messageTypeId, global::System.Int32 eventTypeId, global::System.String receiveApp, global::System.Boolean parseError)
    {
      OutMessage outMessage = new OutMessage();
      outMessage.MessageId = messageId;
      outMessage.HL7Version = hL7Version;
      outMessage.DateInserted = dateInserted;
      outMessage.MessageControlId = messageControlId;
      outMessage.MessageTypeId = messageTypeId;
      outMessage.EventTypeId = eventTypeId;
      outMessage.ReceiveApp = receiveApp;
      outMessage.ParseError = parseError;
      return outMessage;
    }

    #endregion
    #region Primitive Properties

    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
    [DataMemberAttribute()]
    public global::System.Int64 MessageId
    {
      get
      {
        return _MessageId;
      }
      set
      {
        if (_MessageId != value)
        {
          ReportPropertyChanging("MessageId");
          _MessageId = StructuralObject.SetValidValue(value, "MessageId");
          ReportPropertyChanged("MessageId");
        }
      }
    }
    private global::System.Int64 _MessageId;

    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
    [DataMemberAttribute()]
    public global::System.String HL7Version
    {
      get
      {
        return _HL7Version;
      }
      set
      {
        ReportPropertyChanging("HL7Version");
        _HL7Version = StructuralObject.SetValidValue(value, false, "HL7Version");
        ReportPropertyChanged("HL7Version");
      }
    }
    private global::System.String _HL7Version;

    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
    [DataMemberAttribute()]
    public global::System.DateTime DateInserted
    {
      get
      {
        return _DateInserted;
      }
      set
      {
        ReportPropertyChanging("DateInserted");
        _DateInserted = StructuralObject.SetValidValue(value, "DateInserted");
        ReportPropertyChanged("DateInserted");
      }
    }
    private global::System.DateTime _DateInserted;

    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
    [DataMemberAttribute()]
    public global::System.String MessageControlId
    {
      get
      {
        return _MessageControlId;
      }
      set
      {
        ReportPropertyChanging("MessageControlId");
        _MessageControlId = StructuralObject.SetValidValue(value, false, "MessageControlId");
        ReportPropertyChanged("MessageControlId");
      }
    }
    private global::System.String _MessageControlId;

    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
    [DataMemberAttribute()]
    public global::System.Int32 MessageTypeId
    {
      get
      {
        return _MessageTypeId;
      }
      set
      {
        ReportPropertyChanging("MessageTypeId");
        _MessageTypeId = StructuralObject.SetValidValue(value, "MessageTypeId");
        ReportPropertyChanged("MessageTypeId");
      }
    }
    private global::System.Int32 _MessageTypeId;

    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
    [DataMemberAttribute()]
    public global::System.Int32 EventTypeId
    {
      get
      {
        return _EventTypeId;
      }
      set
      {
        ReportPropertyChanging("EventTypeId");
        _EventTypeId = StructuralObject.SetValidValue(value, "EventTypeId");
        ReportPropertyChanged("EventTypeId");
      }
    }
    private global::System.Int32 _EventTypeId;

    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
    [DataMemberAttribute()]
    public global::System.String ReceiveApp
    {
      get
      {
        return _ReceiveApp;
      }
      set
      {
        ReportPropertyChanging("ReceiveApp");
        _ReceiveApp = StructuralObject.SetValidValue(value, false, "ReceiveApp");
        ReportPropertyChanged("ReceiveApp");
      }
    }
    private global::System.String _ReceiveApp;

    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
    [DataMemberAttribute()]
    public global::System.String AckMessage
    {
      get
      {
        return _AckMessage;
      }
      set
      {
        ReportPropertyChanging("AckMessage");
        _AckMessage = StructuralObject.SetValidValue(value, true, "AckMessage");
        ReportPropertyChanged("AckMessage");
      }
    }
    private global::System.String _AckMessage;

    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
    [DataMemberAttribute()]
    public global::System.String MessageUnparsed
    {
      get
      {
        return _MessageUnparsed;
      }
      set
      {
        ReportPropertyChanging("MessageUnparsed");
        _MessageUnparsed = StructuralObject.SetValidValue(value, true, "MessageUnparsed");
        ReportPropertyChanged("MessageUnparsed");
      }
    }
    private global::System.String _MessageUnparsed;

    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
    [DataMemberAttribute()]
    public global::System.Boolean ParseError
    {
      get
      {
        return _ParseError;
      }
      set
      {
        ReportPropertyChanging("ParseError");
        _ParseError = StructuralObject.SetValidValue(value, "ParseError");
        ReportPropertyChanged("ParseError");
      }
    }
    private global::System.Boolean _ParseError;

    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
    [DataMemberAttribute()]
    public Nullable<global::System.Int32> NumerOfRetries
    {
      get
      {
        return _NumerOfRetries;
      }
      set
      {
        ReportPropertyChanging("NumerOfRetries");
        _NumerOfRetries = StructuralObject.SetValidValue(value, "NumerOfRetries");
        ReportPropertyChanged("NumerOfRetries");
      }
    }
    private Nullable<global::System.Int32> _NumerOfRetries;

    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
    [DataMemberAttribute()]
    public Nullable<global::System.DateTime> LastTry
    {
      get
      {
        return _LastTry;
      }
      set
      {
        ReportPropertyChanging("LastTry");
        _LastTry = StructuralObject.SetValidValue(value, "LastTry");
        ReportPropertyChanged("LastTry");
      }
    }
    private Nullable<global::System.DateTime> _LastTry;

    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
    [DataMemberAttribute()]
    public Nullable<global::System.Guid> ErrorTypeId
    {
      get
      {
        return _ErrorTypeId;
      }
      set
      {
        ReportPropertyChanging("ErrorTypeId");
        _ErrorTypeId = StructuralObject.SetValidValue(value, "ErrorTypeId");
        ReportPropertyChanged("ErrorTypeId");
      }
    }
    private Nullable<global::System.Guid> _ErrorTypeId;

    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
    [DataMemberAttribute()]
    public global::System.String ErrorDescription
    {
      get
      {
        return _ErrorDescription;
      }
      set
      {
        ReportPropertyChanging("ErrorDescription");
        _ErrorDescription = StructuralObject.SetValidValue(value, true, "ErrorDescription");
        ReportPropertyChanged("ErrorDescription");
      }
    }
    private global::System.String _ErrorDescription;

    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
    [DataMemberAttribute()]
    public Nullable<global::System.Boolean> Suspended
    {
      get
      {
        return _Suspended;
      }
      set
      {
        ReportPropertyChanging("Suspended");
        _Suspended = StructuralObject.SetValidValue(value, "Suspended");
        ReportPropertyChanged("Suspended");
      }
    }
    private Nullable<global::System.Boolean> _Suspended;

    #endregion

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        public bool Active
        {
            get
            {
                return (this.Suspended == false) ? true : false;
            }
        }

  }
  
  /// <summary>
  /// No Metadata Documentation available.
  /// </summary>
  [EdmEntityTypeAttribute(NamespaceName="ralvaTra.Patient.Data.HL7.MALinkModel", Name="Parameter")]
  [Serializable()]
  [DataContractAttribute(IsReference=true)]
  public class Parameter : EntityObject
  {
    #region Factory Method

    /// <summary>
    /// Create a new Parameter object.
    /// </summary>
    /// <param name="parameterId">Initial value of the ParameterId property.</param>
    /// <param name="name">Initial value of the Name property.</param>
    /// <param name="value">Initial value of the Value property.</param>
    public static Parameter CreateParameter(global::System.Guid parameterId, global::System.String name, global::System.String value)
    {
      Parameter parameter = new Parameter();
      parameter.ParameterId = parameterId;
      parameter.Name = name;
      parameter.Value = value;
      return parameter;
    }

    #endregion
    #region Primitive Properties

    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
    [DataMemberAttribute()]
    public global::System.Guid ParameterId
    {
      get
      {
        return _ParameterId;
      }
      set
      {
        if (_ParameterId != value)
        {
          ReportPropertyChanging("ParameterId");
          _ParameterId = StructuralObject.SetValidValue(value, "ParameterId");
          ReportPropertyChanged("ParameterId");
        }
      }
    }
    private global::System.Guid _ParameterId;

    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
    [DataMemberAttribute()]
    public global::System.String Name
    {
      get
      {
        return _Name;
      }
      set
      {
        ReportPropertyChanging("Name");
        _Name = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false, "Name");
        ReportPropertyChanged("Name");
      }
    }
    private global::System.String _Name;

    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
    [DataMemberAttribute()]
    public global::System.String Value
    {
      get
      {
        return _Value;
      }
      set
      {
        ReportPropertyChanging("Value");
        _Value = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false, "Value");
        ReportPropertyChanged("Value");
      }
    }
    private global::System.String _Value;

    #endregion

  }
  
  /// <summary>
  /// No Metadata Documentation available.
  /// </summary>
  [EdmEntityTypeAttribute(NamespaceName="ralvaTra.Patient.Data.HL7.MALinkModel", Name="SegmentLog")]
  [Serializable()]
  [DataContractAttribute(IsReference=true)]
  public class SegmentLog : EntityObject
  {
    #region Factory Method

    /// <summary>
    /// Create a new SegmentLog object.
    /// </summary>
    /// <param name="segmentLogId">Initial value of the SegmentLogId property.</param>
    /// <param name="messageLogId">Initial value of the MessageLogId property.</param>
    /// <param name="segmentTypeId">Initial value of the SegmentTypeId property.</param>
    public static SegmentLog CreateSegmentLog(global::System.Int64 segmentLogId, global::System.Int64 messageLogId, global::System.Int32 segmentTypeId)
    {
      SegmentLog segmentLog = new SegmentLog();
      segmentLog.SegmentLogId = segmentLogId;
      segmentLog.MessageLogId = messageLogId;
      segmentLog.SegmentTypeId = segmentTypeId;
      return segmentLog;
    }

    #endregion
    #region Primitive Properties

    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
    [DataMemberAttribute()]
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
          ReportPropertyChanging("SegmentLogId");
          _SegmentLogId = StructuralObject.SetValidValue(value, "SegmentLogId");
          ReportPropertyChanged("SegmentLogId");
        }
      }
    }
    private global::System.Int64 _SegmentLogId;

    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
    [DataMemberAttribute()]
    public global::System.Int64 MessageLogId
    {
      get
      {
        return _MessageLogId;
      }
      set
      {
        ReportPropertyChanging("MessageLogId");
        _MessageLogId = StructuralObject.SetValidValue(value, "MessageLogId");
        ReportPropertyChanged("MessageLogId");
      }
    }
    private global::System.Int64 _MessageLogId;

    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
    [DataMemberAttribute()]
    public global::System.Int32 SegmentTypeId
    {
      get
      {
        return _SegmentTypeId;
      }
      set
      {
        ReportPropertyChanging("SegmentTypeId");
        _SegmentTypeId = StructuralObject.SetValidValue(value, "SegmentTypeId");
        ReportPropertyChanged("SegmentTypeId");
      }
    }
    private global::System.Int32 _SegmentTypeId;

    #endregion

    #region Navigation Properties
    
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [XmlIgnoreAttribute()]
    [SoapIgnoreAttribute()]
    [DataMemberAttribute()]
    [EdmRelationshipNavigationPropertyAttribute("ralvaTra.Patient.Data.HL7.MALinkModel", "FK_tblMessageGroup_tblMessage", "MessageLog")]
    public MessageLog MessageLog
    {
      get
      {
        return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<ralvaTra.Patient.Data.HL7.MessageLog>("ralvaTra.Patient.Data.HL7.MALinkModel.FK_tblMessageGroup_tblMessage", "MessageLog").Value;
      }
      set
      {
        ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<ralvaTra.Patient.Data.HL7.MessageLog>("ralvaTra.Patient.Data.HL7.MALinkModel.FK_tblMessageGroup_tblMessage", "MessageLog").Value = value;
      }
    }
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [BrowsableAttribute(false)]
    [DataMemberAttribute()]
    public EntityReference<MessageLog> MessageLogReference
    {
      get
      {
        return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<MessageLog>("ralvaTra.Patient.Data.HL7.MALinkModel.FK_tblMessageGroup_tblMessage", "MessageLog");
      }
      set
      {
        if ((value != null))
        {
          ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<MessageLog>("ralvaTra.Patient.Data.HL7.MALinkModel.FK_tblMessageGroup_tblMessage", "MessageLog", value);
        }
      }
    }

    #endregion
  }
  
  /// <summary>
  /// No Metadata Documentation available.
  /// </summary>
  [EdmEntityTypeAttribute(NamespaceName="ralvaTra.Patient.Data.HL7.MALinkModel", Name="SegmentType")]
  [Serializable()]
  [DataContractAttribute(IsReference=true)]
  public class SegmentType : EntityObject
  {
    #region Factory Method

    /// <summary>
    /// Create a new SegmentType object.
    /// </summary>
    /// <param name="segmentTypeId">Initial value of the SegmentTypeId property.</param>
    /// <param name="name">Initial value of the Name property.</param>
    /// <param name="description">Initial value of the Description property.</param>
    public static SegmentType CreateSegmentType(global::System.Int32 segmentTypeId, global::System.String name, global::System.String description)
    {
      SegmentType segmentType = new SegmentType();
      segmentType.SegmentTypeId = segmentTypeId;
      segmentType.Name = name;
      segmentType.Description = description;
      return segmentType;
    }

    #endregion
    #region Primitive Properties

    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
    [DataMemberAttribute()]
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
          ReportPropertyChanging("SegmentTypeId");
          _SegmentTypeId = StructuralObject.SetValidValue(value, "SegmentTypeId");
          ReportPropertyChanged("SegmentTypeId");
        }
      }
    }
    private global::System.Int32 _SegmentTypeId;

    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
    [DataMemberAttribute()]
    public global::System.String Name
    {
      get
      {
        return _Name;
      }
      set
      {
        ReportPropertyChanging("Name");
        _Name = StructuralObject.SetValidValue(value, false, "Name");
        ReportPropertyChanged("Name");
      }
    }
    private global::System.String _Name;

    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
    [DataMemberAttribute()]
    public global::System.String Description
    {
      get
      {
        return _Description;
      }
      set
      {
        ReportPropertyChanging("Description");
        _Description = StructuralObject.SetValidValue(value, false, "Description");
        ReportPropertyChanged("Description");
      }
    }
    private global::System.String _Description;

    #endregion

  }
  
  /// <summary>
  /// No Metadata Documentation available.
  /// </summary>
  [EdmEntityTypeAttribute(NamespaceName="ralvaTra.Patient.Data.HL7.MALinkModel", Name="SetupComponent")]
  [Serializable()]
  [DataContractAttribute(IsReference=true)]
  public class SetupComponent : EntityObject
  {
    #region Factory Method

    /// <summary>
    /// Create a new SetupComponent object.
    /// </summary>
    /// <param name="setupComponentId">Initial value of the SetupComponentId property.</param>
    /// <param name="parentCompositeIndex">Initial value of the ParentCompositeIndex property.</param>
    /// <param name="childCompositeIndex">Initial value of the ChildCompositeIndex property.</param>
    /// <param name="grandChildCompositeIndex">Initial value of the GrandChildCompositeIndex property.</param>
    /// <param name="description">Initial value of the Description property.</param>
    /// <param name="simpleFieldId">Initial value of the SimpleFieldId property.</param>
    /// <param name="activeSubComponentId">Initial value of the ActiveSubComponentId property.</param>
    /// <param name="simpleField">Initial value of the SimpleField property.</param>
    public static SetupComponent CreateSetupComponent(global::System.Guid setupComponentId, global::System.Int32 parentCompositeIndex, global::System.Int32 childCompositeIndex, global::System.Int32 grandChildCompositeIndex, global::System.String description, global::System.Int32 simpleFieldId, global::System.Guid activeSubComponentId, global::System.String simpleField)
    {
      SetupComponent setupComponent = new SetupComponent();
      setupComponent.SetupComponentId = setupComponentId;
      setupComponent.ParentCompositeIndex = parentCompositeIndex;
      setupComponent.ChildCompositeIndex = childCompositeIndex;
      setupComponent.GrandChildCompositeIndex = grandChildCompositeIndex;
      setupComponent.Description = description;
      setupComponent.SimpleFieldId = simpleFieldId;
      setupComponent.ActiveSubComponentId = activeSubComponentId;
      setupComponent.SimpleField = simpleField;
      return setupComponent;
    }

    #endregion
    #region Primitive Properties

    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
    [DataMemberAttribute()]
    public global::System.Guid SetupComponentId
    {
      get
      {
        return _SetupComponentId;
      }
      set
      {
        if (_SetupComponentId != value)
        {
          ReportPropertyChanging("SetupComponentId");
          _SetupComponentId = StructuralObject.SetValidValue(value, "SetupComponentId");
          ReportPropertyChanged("SetupComponentId");
        }
      }
    }
    private global::System.Guid _SetupComponentId;

    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
    [DataMemberAttribute()]
    public global::System.Int32 ParentCompositeIndex
    {
      get
      {
        return _ParentCompositeIndex;
      }
      set
      {
        ReportPropertyChanging("ParentCompositeIndex");
        _ParentCompositeIndex = StructuralObject.SetValidValue(value, "ParentCompositeIndex");
        ReportPropertyChanged("ParentCompositeIndex");
      }
    }
    private global::System.Int32 _ParentCompositeIndex;

    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
    [DataMemberAttribute()]
    public global::System.Int32 ChildCompositeIndex
    {
      get
      {
        return _ChildCompositeIndex;
      }
      set
      {
        ReportPropertyChanging("ChildCompositeIndex");
        _ChildCompositeIndex = StructuralObject.SetValidValue(value, "ChildCompositeIndex");
        ReportPropertyChanged("ChildCompositeIndex");
      }
    }
    private global::System.Int32 _ChildCompositeIndex;

    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
    [DataMemberAttribute()]
    public global::System.Int32 GrandChildCompositeIndex
    {
      get
      {
        return _GrandChildCompositeIndex;
      }
      set
      {
        ReportPropertyChanging("GrandChildCompositeIndex");
        _GrandChildCompositeIndex = StructuralObject.SetValidValue(value, "GrandChildCompositeIndex");
        ReportPropertyChanged("GrandChildCompositeIndex");
      }
    }
    private global::System.Int32 _GrandChildCompositeIndex;

    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
    [DataMemberAttribute()]
    public global::System.String Description
    {
      get
      {
        return _Description;
      }
      set
      {
        ReportPropertyChanging("Description");
        _Description = StructuralObject.SetValidValue(value, false, "Description");
        ReportPropertyChanged("Description");
      }
    }
    private global::System.String _Description;

    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
    [DataMemberAttribute()]
    public global::System.Int32 SimpleFieldId
    {
      get
      {
        return _SimpleFieldId;
      }
      set
      {
        ReportPropertyChanging("SimpleFieldId");
        _SimpleFieldId = StructuralObject.SetValidValue(value, "SimpleFieldId");
        ReportPropertyChanged("SimpleFieldId");
      }
    }
    private global::System.Int32 _SimpleFieldId;

    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
    [DataMemberAttribute()]
    public global::System.Guid ActiveSubComponentId
    {
      get
      {
        return _ActiveSubComponentId;
      }
      set
      {
        ReportPropertyChanging("ActiveSubComponentId");
        _ActiveSubComponentId = StructuralObject.SetValidValue(value, "ActiveSubComponentId");
        ReportPropertyChanged("ActiveSubComponentId");
      }
    }
    private global::System.Guid _ActiveSubComponentId;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String SimpleField
        {
          get
          {
            return _SimpleField;
          }
          set
          {
            ReportPropertyChanging("SimpleField");
            _SimpleField = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false, "SimpleField");
            ReportPropertyChanged("SimpleField");
          }
        }
        private global::System.String _SimpleField;

    #endregion

  }
  
  /// <summary>
  /// No Metadata Documentation available.
  /// </summary>
  [EdmEntityTypeAttribute(NamespaceName="ralvaTra.Patient.Data.HL7.MALinkModel", Name="SetupSegment")]
  [Serializable()]
  [DataContractAttribute(IsReference=true)]
  public class SetupSegment : EntityObject
  {
    #region Factory Method

    /// <summary>
    /// Create a new SetupSegment object.
    /// </summary>
    /// <param name="setupSegmentId">Initial value of the SetupSegmentId property.</param>
    /// <param name="componentTypeId">Initial value of the ComponentTypeId property.</param>
    /// <param name="componentType">Initial value of the ComponentType property.</param>
    /// <param name="inUse">Initial value of the InUse property.</param>
    /// <param name="supported">Initial value of the Supported property.</param>
    public static SetupSegment CreateSetupSegment(global::System.Guid setupSegmentId, global::System.Int32 componentTypeId, global::System.String componentType, global::System.Boolean inUse, global::System.Boolean supported)
    {
      SetupSegment setupSegment = new SetupSegment();
      setupSegment.SetupSegmentId = setupSegmentId;
      setupSegment.ComponentTypeId = componentTypeId;
      setupSegment.ComponentType = componentType;
      setupSegment.InUse = inUse;
      setupSegment.Supported = supported;
      return setupSegment;
    }

    #endregion
    #region Primitive Properties

    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
    [DataMemberAttribute()]
    public global::System.Guid SetupSegmentId
    {
      get
      {
        return _SetupSegmentId;
      }
      set
      {
        if (_SetupSegmentId != value)
        {
          ReportPropertyChanging("SetupSegmentId");
          _SetupSegmentId = StructuralObject.SetValidValue(value, "SetupSegmentId");
          ReportPropertyChanged("SetupSegmentId");
        }
      }
    }
    private global::System.Guid _SetupSegmentId;

    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
    [DataMemberAttribute()]
    public global::System.Int32 ComponentTypeId
    {
      get
      {
        return _ComponentTypeId;
      }
      set
      {
        ReportPropertyChanging("ComponentTypeId");
        _ComponentTypeId = StructuralObject.SetValidValue(value, "ComponentTypeId");
        ReportPropertyChanged("ComponentTypeId");
      }
    }
    private global::System.Int32 _ComponentTypeId;

    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
    [DataMemberAttribute()]
    public global::System.String ComponentType
    {
      get
      {
        return _ComponentType;
      }
      set
      {
        ReportPropertyChanging("ComponentType");
        _ComponentType = StructuralObject.SetValidValue(value, false, "ComponentType");
        ReportPropertyChanged("ComponentType");
      }
    }
    private global::System.String _ComponentType;

    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
    [DataMemberAttribute()]
    public global::System.Boolean InUse
    {
      get
      {
        return _InUse;
      }
      set
      {
        ReportPropertyChanging("InUse");
        _InUse = StructuralObject.SetValidValue(value, "InUse");
        ReportPropertyChanged("InUse");
      }
    }
    private global::System.Boolean _InUse;

    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
    [DataMemberAttribute()]
    public global::System.Boolean Supported
    {
      get
      {
        return _Supported;
      }
      set
      {
        ReportPropertyChanging("Supported");
        _Supported = StructuralObject.SetValidValue(value, "Supported");
        ReportPropertyChanged("Supported");
      }
    }
    private global::System.Boolean _Supported;

    #endregion

  }
  
  /// <summary>
  /// No Metadata Documentation available.
  /// </summary>
  [EdmEntityTypeAttribute(NamespaceName="ralvaTra.Patient.Data.HL7.MALinkModel", Name="SimpleField")]
  [Serializable()]
  [DataContractAttribute(IsReference=true)]
  public class SimpleField : EntityObject
  {
    #region Factory Method

    /// <summary>
    /// Create a new SimpleField object.
    /// </summary>
    /// <param name="simpleFieldId">Initial value of the SimpleFieldId property.</param>
    /// <param name="name">Initial value of the Name property.</param>
    /// <param name="simpleFieldTypeId">Initial value of the SimpleFieldTypeId property.</param>
    public static SimpleField CreateSimpleField(global::System.Int32 simpleFieldId, global::System.String name, global::System.Int32 simpleFieldTypeId)
    {
      SimpleField simpleField = new SimpleField();
      simpleField.SimpleFieldId = simpleFieldId;
      simpleField.Name = name;
      simpleField.SimpleFieldTypeId = simpleFieldTypeId;
      return simpleField;
    }

    #endregion
    #region Primitive Properties

    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
    [DataMemberAttribute()]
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
          ReportPropertyChanging("SimpleFieldId");
          _SimpleFieldId = StructuralObject.SetValidValue(value, "SimpleFieldId");
          ReportPropertyChanged("SimpleFieldId");
        }
      }
    }
    private global::System.Int32 _SimpleFieldId;

    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
    [DataMemberAttribute()]
    public global::System.String Name
    {
      get
      {
        return _Name;
      }
      set
      {
        ReportPropertyChanging("Name");
        _Name = StructuralObject.SetValidValue(value, false, "Name");
        ReportPropertyChanged("Name");
      }
    }
    private global::System.String _Name;

    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
    [DataMemberAttribute()]
    public global::System.Int32 SimpleFieldTypeId
    {
      get
      {
        return _SimpleFieldTypeId;
      }
      set
      {
        ReportPropertyChanging("SimpleFieldTypeId");
        _SimpleFieldTypeId = StructuralObject.SetValidValue(value, "SimpleFieldTypeId");
        ReportPropertyChanged("SimpleFieldTypeId");
      }
    }
    private global::System.Int32 _SimpleFieldTypeId;

    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
    [DataMemberAttribute()]
    public global::System.String DataType
    {
      get
      {
        return _DataType;
      }
      set
      {
        ReportPropertyChanging("DataType");
        _DataType = StructuralObject.SetValidValue(value, true, "DataType");
        ReportPropertyChanged("DataType");
      }
    }
    private global::System.String _DataType;

    #endregion

  }
  
  /// <summary>
  /// No Metadata Documentation available.
  /// </summary>
  [EdmEntityTypeAttribute(NamespaceName="ralvaTra.Patient.Data.HL7.MALinkModel", Name="SimpleFieldType")]
  [Serializable()]
  [DataContractAttribute(IsReference=true)]
  public class SimpleFieldType : EntityObject
  {
    #region Factory Method

    /// <summary>
    /// Create a new SimpleFieldType object.
    /// </summary>
    /// <param name="simpleFieldTypeId">Initial value of the SimpleFieldTypeId property.</param>
    /// <param name="name">Initial value of the Name property.</param>
    public static SimpleFieldType CreateSimpleFieldType(global::System.Int32 simpleFieldTypeId, global::System.String name)
    {
      SimpleFieldType simpleFieldType = new SimpleFieldType();
      simpleFieldType.SimpleFieldTypeId = simpleFieldTypeId;
      simpleFieldType.Name = name;
      return simpleFieldType;
    }

    #endregion
    #region Primitive Properties

    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
    [DataMemberAttribute()]
    public global::System.Int32 SimpleFieldTypeId
    {
      get
      {
        return _SimpleFieldTypeId;
      }
      set
      {
        if (_SimpleFieldTypeId != value)
        {
          ReportPropertyChanging("SimpleFieldTypeId");
          _SimpleFieldTypeId = StructuralObject.SetValidValue(value, "SimpleFieldTypeId");
          ReportPropertyChanged("SimpleFieldTypeId");
        }
      }
    }
    private global::System.Int32 _SimpleFieldTypeId;

    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
    [DataMemberAttribute()]
    public global::System.String Name
    {
      get
      {
        return _Name;
      }
      set
      {
        ReportPropertyChanging("Name");
        _Name = StructuralObject.SetValidValue(value, false, "Name");
        ReportPropertyChanged("Name");
      }
    }
    private global::System.String _Name;

    #endregion

  }

  #endregion

}
