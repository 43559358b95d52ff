/*
 * Defines three Entity Framework entity classes, ReportResult, ReportResultView and ReportSection.
 * Each derives from EntityObject, is bound by attributes to the PatManModel conceptual model, and
 * is serialized as a data contract that preserves object references. Each class has a static
 * factory that fills its non-nullable properties. Every scalar setter follows the same three
 * steps: ReportPropertyChanging, then StructuralObject.SetValidValue, then ReportPropertyChanged,
 * so an attached ObjectContext can keep the original value and mark the property modified. Only
 * entity-key properties compare the incoming value first and skip all of this when it is
 * unchanged. The partial sync implementations build on the LastChanged and key Id properties
 * declared here.
 */
using System;
using System.Runtime.Serialization;
using System.Data.Objects.DataClasses;
using System.Xml.Serialization;
using System.Data.Objects;
using System.Linq.Expressions;
using System.Data.EntityClient;
using System.Data.Common;


namespace ralvaTra.Patient.Data
{
#region Codigo Principal

#region ReportResult

[global::System.Serializable()]
[global::System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="ralvaTra.Patient.Data.PatManModel", Name="ReportResult")]
[global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
public partial class ReportResult : global::System.Data.Objects.DataClasses.EntityObject, ITwoWaySyncable
{

    /// <summary>
    /// Sets the eight non-nullable properties through their public setters, so each assignment
    /// raises change notifications even on this new, detached instance. A null reportName throws
    /// ConstraintException from SetValidValue. The eight nullable properties (Template, Version,
    /// PublishedBy, PublishedDate, ExternalPath, Deleted, LastUploadedUtcDate, VisitId) are left
    /// null for the caller to fill afterwards.
    /// </summary>
    public static ReportResult CreateReportResult(global::System.Guid reportResultId, global::System.Guid examId, global::System.Guid reportTypeId, global::System.DateTime creationDate, global::System.String reportName, global::System.Guid createdBy, global::System.DateTime lastChanged, global::System.Guid serverId)
    {
        ReportResult reportResult = new ReportResult();
        reportResult.ReportResultId = reportResultId;
        reportResult.ExamId = examId;
        reportResult.ReportTypeId = reportTypeId;
        reportResult.CreationDate = creationDate;
        reportResult.ReportName = reportName;
        reportResult.CreatedBy = createdBy;
        reportResult.LastChanged = lastChanged;
        reportResult.ServerId = serverId;
        return reportResult;
    }

    #region Primitive Properties
    /// <summary>
    /// The only entity key of ReportResult. The partial sync implementation exposes it read-only as
    /// UniqueId, so this setter is the one place the identity can be assigned.
    /// </summary>
    [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
    [global::System.Runtime.Serialization.DataMember()]
    public global::System.Guid ReportResultId
    {
        get
        {
            return _ReportResultId;
        }
        set
        {
            // Key guard: assigning the value the property already holds raises no notifications.
            // Entity Framework refuses a real key change on an entity its context is tracking, so
            // assign a new Id before adding or attaching the object.
            if (_ReportResultId != value)
            {
                // Changing has to come before the field write so the change tracker can capture
                // the old value. Changed comes after it so the tracker can record the property as
                // modified.
                this.ReportPropertyChanging("ReportResultId");
                // A Guid cannot be null, so validation has nothing to reject and the value passes
                // straight through. The name string only identifies the property to the validation
                // call.
                _ReportResultId = StructuralObject.SetValidValue(value, "ReportResultId");
                this.ReportPropertyChanged("ReportResultId");
            }
        }
    }
    private global::System.Guid _ReportResultId;
    
    /// <summary>
    /// Required, non-key Guid. There is no equality guard, so assigning the current value again
    /// still raises both notifications.
    /// </summary>
    [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
    [global::System.Runtime.Serialization.DataMember()]
    public global::System.Guid ExamId
    {
        get
        {
            return _ExamId;
        }
        set
        {
            this.ReportPropertyChanging("ExamId");
            _ExamId = StructuralObject.SetValidValue(value, "ExamId");
            this.ReportPropertyChanged("ExamId");
        }
    }
    private global::System.Guid _ExamId;
    
    /// <summary>
    /// Required Guid supplied by the factory. Like every non-key property in these classes, it is
    /// written without comparing to the old value.
    /// </summary>
    [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
    [global::System.Runtime.Serialization.DataMember()]
    public global::System.Guid ReportTypeId
    {
        get
        {
            return _ReportTypeId;
        }
        set
        {
            this.ReportPropertyChanging("ReportTypeId");
            _ReportTypeId = StructuralObject.SetValidValue(value, "ReportTypeId");
            this.ReportPropertyChanged("ReportTypeId");
        }
    }
    private global::System.Guid _ReportTypeId;
    
    /// <summary>
    /// Nullable binary property. The getter goes through GetValidValue. The true flag in the setter
    /// lets null through, unlike ReportSection.Template, which rejects it.
    /// </summary>
    [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
    [global::System.Runtime.Serialization.DataMember()]
    public byte[] Template
    {
        get
        {
            return StructuralObject.GetValidValue(_Template);
        }
        set
        {
            this.ReportPropertyChanging("Template");
            _Template = StructuralObject.SetValidValue(value, true, "Template");
            this.ReportPropertyChanged("Template");
        }
    }
    private byte[] _Template;
    
    /// <summary>
    /// Optional integer. Null means no value, and the factory leaves it null.
    /// </summary>
    [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
    [global::System.Runtime.Serialization.DataMember()]
    public Nullable<int> Version
    {
        get
        {
            return _Version;
        }
        set
        {
            this.ReportPropertyChanging("Version");
            _Version = StructuralObject.SetValidValue(value, "Version");
            this.ReportPropertyChanged("Version");
        }
    }
    private Nullable<int> _Version;
    
    /// <summary>
    /// Optional Guid that the factory leaves null. Unlike CreatedBy it is not required.
    /// </summary>
    [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
    [global::System.Runtime.Serialization.DataMember()]
    public Nullable<global::System.Guid> PublishedBy
    {
        get
        {
            return _PublishedBy;
        }
        set
        {
            this.ReportPropertyChanging("PublishedBy");
            _PublishedBy = StructuralObject.SetValidValue(value, "PublishedBy");
            this.ReportPropertyChanged("PublishedBy");
        }
    }
    private Nullable<global::System.Guid> _PublishedBy;
    
    /// <summary>
    /// Optional timestamp, null on a freshly created instance. The view entity derives its
    /// IsPublished and TimeStamp helpers from its own PublishedDate column of the same name.
    /// </summary>
    [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
    [global::System.Runtime.Serialization.DataMember()]
    public Nullable<global::System.DateTime> PublishedDate
    {
        get
        {
            return _PublishedDate;
        }
        set
        {
            this.ReportPropertyChanging("PublishedDate");
            _PublishedDate = StructuralObject.SetValidValue(value, "PublishedDate");
            this.ReportPropertyChanged("PublishedDate");
        }
    }
    private Nullable<global::System.DateTime> _PublishedDate;
    
    /// <summary>
    /// Required DateTime. As a value type it holds DateTime.MinValue, not null, until the factory
    /// or a caller assigns it.
    /// </summary>
    [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
    [global::System.Runtime.Serialization.DataMember()]
    public global::System.DateTime CreationDate
    {
        get
        {
            return _CreationDate;
        }
        set
        {
            this.ReportPropertyChanging("CreationDate");
            _CreationDate = StructuralObject.SetValidValue(value, "CreationDate");
            this.ReportPropertyChanged("CreationDate");
        }
    }
    private global::System.DateTime _CreationDate;
    
    /// <summary>
    /// Required string. The false nullability flag makes SetValidValue throw ConstraintException on
    /// null. An empty string is still accepted.
    /// </summary>
    [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
    [global::System.Runtime.Serialization.DataMember()]
    public global::System.String ReportName
    {
        get
        {
            return _ReportName;
        }
        set
        {
            this.ReportPropertyChanging("ReportName");
            _ReportName = StructuralObject.SetValidValue(value, false, "ReportName");
            this.ReportPropertyChanged("ReportName");
        }
    }
    private global::System.String _ReportName;
    
    /// <summary>
    /// Required Guid here, whereas ReportSection.CreatedBy is nullable.
    /// </summary>
    [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
    [global::System.Runtime.Serialization.DataMember()]
    public global::System.Guid CreatedBy
    {
        get
        {
            return _CreatedBy;
        }
        set
        {
            this.ReportPropertyChanging("CreatedBy");
            _CreatedBy = StructuralObject.SetValidValue(value, "CreatedBy");
            this.ReportPropertyChanged("CreatedBy");
        }
    }
    private global::System.Guid _CreatedBy;
    
    /// <summary>
    /// Required timestamp that the sync implementation exposes as LastUpdated. Setting LastUpdated
    /// to null keeps the current value here instead of replacing it.
    /// </summary>
    [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
    [global::System.Runtime.Serialization.DataMember()]
    public global::System.DateTime LastChanged
    {
        get
        {
            return _LastChanged;
        }
        set
        {
            this.ReportPropertyChanging("LastChanged");
            _LastChanged = StructuralObject.SetValidValue(value, "LastChanged");
            this.ReportPropertyChanged("LastChanged");
        }
    }
    private global::System.DateTime _LastChanged;
    
    /// <summary>
    /// Optional string. The true flag tells SetValidValue to accept null.
    /// </summary>
    [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
    [global::System.Runtime.Serialization.DataMember()]
    public string ExternalPath
    {
        get
        {
            return _ExternalPath;
        }
        set
        {
            this.ReportPropertyChanging("ExternalPath");
            _ExternalPath = StructuralObject.SetValidValue(value, true, "ExternalPath");
            this.ReportPropertyChanged("ExternalPath");
        }
    }
    private string _ExternalPath;
    
    /// <summary>
    /// Required Guid set by the factory. It is not part of the key, so it has no equality guard.
    /// </summary>
    [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
    [global::System.Runtime.Serialization.DataMember()]
    public global::System.Guid ServerId
    {
        get
        {
            return _ServerId;
        }
        set
        {
            this.ReportPropertyChanging("ServerId");
            _ServerId = StructuralObject.SetValidValue(value, "ServerId");
            this.ReportPropertyChanged("ServerId");
        }
    }
    private global::System.Guid _ServerId;
    
    /// <summary>
    /// Three-state flag: null, true or false. The factory leaves it null, so code reading it must
    /// handle the missing case as well as false.
    /// </summary>
    [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
    [global::System.Runtime.Serialization.DataMember()]
    public Nullable<global::System.Boolean> Deleted
    {
        get
        {
            return _Deleted;
        }
        set
        {
            this.ReportPropertyChanging("Deleted");
            _Deleted = StructuralObject.SetValidValue(value, "Deleted");
            this.ReportPropertyChanged("Deleted");
        }
    }
    private Nullable<global::System.Boolean> _Deleted;
    
    /// <summary>
    /// Optional DateTime. The setter stores whatever DateTime it is given and does not convert or
    /// check its Kind.
    /// </summary>
    [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
    [global::System.Runtime.Serialization.DataMember()]
    public Nullable<global::System.DateTime> LastUploadedUtcDate
    {
        get
        {
            return _LastUploadedUtcDate;
        }
        set
        {
            this.ReportPropertyChanging("LastUploadedUtcDate");
            _LastUploadedUtcDate = StructuralObject.SetValidValue(value, "LastUploadedUtcDate");
            this.ReportPropertyChanged("LastUploadedUtcDate");
        }
    }
    private Nullable<global::System.DateTime> _LastUploadedUtcDate;
    
    /// <summary>
    /// Nullable on this entity. On ReportResultView the VisitId column is required and part of the
    /// key.
    /// </summary>
    [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
    [global::System.Runtime.Serialization.DataMember()]
    public Nullable<global::System.Guid> VisitId
    {
        get
        {
            return _VisitId;
        }
        set
        {
            this.ReportPropertyChanging("VisitId");
            _VisitId = StructuralObject.SetValidValue(value, "VisitId");
            this.ReportPropertyChanged("VisitId");
        }
    }
    private Nullable<global::System.Guid> _VisitId;

    #endregion
}

#endregion



#region ReportResultView

[global::System.Serializable()]
[global::System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="ralvaTra.Patient.Data.PatManModel", Name="ReportResultView")]
[global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
public partial class ReportResultView : global::System.Data.Objects.DataClasses.EntityObject
{

    /// <summary>
    /// Fills the nine non-nullable properties: the eight key members plus ServerId. Null name,
    /// createdByName or reportTypeName throws ConstraintException. PublishedDate, PublishedByName,
    /// ExternalPath, Version, Deleted and EId stay null.
    /// </summary>
    public static ReportResultView CreateReportResultView(global::System.String name, global::System.Boolean type, global::System.DateTime creationDate, global::System.String createdByName, global::System.Guid examId, global::System.Guid reportResultId, global::System.String reportTypeName, global::System.Guid serverId, global::System.Guid visitId)
    {
        ReportResultView reportResultView = new ReportResultView();
        reportResultView.Name = name;
        reportResultView.Type = type;
        reportResultView.CreationDate = creationDate;
        reportResultView.CreatedByName = createdByName;
        reportResultView.ExamId = examId;
        reportResultView.ReportResultId = reportResultId;
        reportResultView.ReportTypeName = reportTypeName;
        reportResultView.ServerId = serverId;
        reportResultView.VisitId = visitId;
        return reportResultView;
    }

    #region Primitive Properties
    
    /// <summary>
    /// One of eight properties that together form the entity key: Name, Type, CreationDate,
    /// CreatedByName, ExamId, ReportResultId, ReportTypeName and VisitId. The object context treats
    /// two instances as the same entity only when all eight match.
    /// </summary>
    [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
    [global::System.Runtime.Serialization.DataMember()]
    public global::System.String Name
    {
        get
        {
            return _Name;
        }
        set
        {
            // String != compares contents, so assigning an equal string here raises no
            // notifications and causes no key-change error.
            if (_Name != value)
            {
                this.ReportPropertyChanging("Name");
                _Name = StructuralObject.SetValidValue(value, false, "Name");
                this.ReportPropertyChanged("Name");
            }
        }
    }
    private global::System.String _Name;
    
    /// <summary>
    /// Boolean key member. It reads false until the factory or a caller sets it.
    /// </summary>
    [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
    [global::System.Runtime.Serialization.DataMember()]
    public global::System.Boolean Type
    {
        get
        {
            return _Type;
        }
        set
        {
            // Same key guard as the other key members. Only a real change from true to false, or
            // back, reaches the notifications.
            if (_Type != value)
            {
                this.ReportPropertyChanging("Type");
                _Type = StructuralObject.SetValidValue(value, "Type");
                this.ReportPropertyChanged("Type");
            }
        }
    }
    private global::System.Boolean _Type;
    
    /// <summary>
    /// Key member. It is also the value TimeStamp returns when PublishedDate is null.
    /// </summary>
    [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
    [global::System.Runtime.Serialization.DataMember()]
    public global::System.DateTime CreationDate
    {
        get
        {
            return _CreationDate;
        }
        set
        {
            // Comparison uses DateTime equality, which looks only at ticks. Two values that differ
            // only in Kind count as equal and skip the update.
            if (_CreationDate != value)
            {
                this.ReportPropertyChanging("CreationDate");
                _CreationDate = StructuralObject.SetValidValue(value, "CreationDate");
                this.ReportPropertyChanged("CreationDate");
            }
        }
    }
    private global::System.DateTime _CreationDate;
    
    /// <summary>
    /// Outside the key, so it is unguarded. When it has a value, IsPublished is true and TimeStamp
    /// returns it.
    /// </summary>
    [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
    [global::System.Runtime.Serialization.DataMember()]
    public Nullable<global::System.DateTime> PublishedDate
    {
        get
        {
            return _PublishedDate;
        }
        set
        {
            this.ReportPropertyChanging("PublishedDate");
            _PublishedDate = StructuralObject.SetValidValue(value, "PublishedDate");
            this.ReportPropertyChanged("PublishedDate");
        }
    }
    private Nullable<global::System.DateTime> _PublishedDate;
    
    /// <summary>
    /// Key member that must not be null. It is what UserName falls back to when PublishedByName is
    /// null or empty.
    /// </summary>
    [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
    [global::System.Runtime.Serialization.DataMember()]
    public global::System.String CreatedByName
    {
        get
        {
            return _CreatedByName;
        }
        set
        {
            if (_CreatedByName != value)
            {
                this.ReportPropertyChanging("CreatedByName");
                _CreatedByName = StructuralObject.SetValidValue(value, false, "CreatedByName");
                this.ReportPropertyChanged("CreatedByName");
            }
        }
    }
    private global::System.String _CreatedByName;
    
    /// <summary>
    /// Optional name. A null or empty value makes UserName return CreatedByName instead.
    /// </summary>
    [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
    [global::System.Runtime.Serialization.DataMember()]
    public global::System.String PublishedByName
    {
        get
        {
            return _PublishedByName;
        }
        set
        {
            this.ReportPropertyChanging("PublishedByName");
            _PublishedByName = StructuralObject.SetValidValue(value, true, "PublishedByName");
            this.ReportPropertyChanged("PublishedByName");
        }
    }
    private global::System.String _PublishedByName;
    
    /// <summary>
    /// Key member; guarded like the other key properties.
    /// </summary>
    [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
    [global::System.Runtime.Serialization.DataMember()]
    public global::System.Guid ExamId
    {
        get
        {
            return _ExamId;
        }
        set
        {
            if (_ExamId != value)
            {
                this.ReportPropertyChanging("ExamId");
                _ExamId = StructuralObject.SetValidValue(value, "ExamId");
                this.ReportPropertyChanged("ExamId");
            }
        }
    }
    private global::System.Guid _ExamId;
    
    /// <summary>
    /// Part of the composite key here. Unlike in ReportResult, this Id alone does not identify a
    /// view instance; all eight key members together do.
    /// </summary>
    [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
    [global::System.Runtime.Serialization.DataMember()]
    public global::System.Guid ReportResultId
    {
        get
        {
            return _ReportResultId;
        }
        set
        {
            if (_ReportResultId != value)
            {
                this.ReportPropertyChanging("ReportResultId");
                _ReportResultId = StructuralObject.SetValidValue(value, "ReportResultId");
                this.ReportPropertyChanged("ReportResultId");
            }
        }
    }
    private global::System.Guid _ReportResultId;

    /// <summary>
    /// Optional string. The true flag accepts null.
    /// </summary>
    [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
    [global::System.Runtime.Serialization.DataMember()]
    public string ExternalPath
    {
        get
        {
            return _ExternalPath;
        }
        set
        {
            this.ReportPropertyChanging("ExternalPath");
            _ExternalPath = StructuralObject.SetValidValue(value, true, "ExternalPath");
            this.ReportPropertyChanged("ExternalPath");
        }
    }
    private string _ExternalPath;
    
    /// <summary>
    /// Optional integer with the same type as ReportResult.Version; left null by the factory.
    /// </summary>
    [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
    [global::System.Runtime.Serialization.DataMember()]
    public Nullable<global::System.Int32> Version
    {
        get
        {
            return _Version;
        }
        set
        {
            this.ReportPropertyChanging("Version");
            _Version = StructuralObject.SetValidValue(value, "Version");
            this.ReportPropertyChanged("Version");
        }
    }
    private Nullable<global::System.Int32> _Version;
    
    /// <summary>
    /// Key member that must not be null. The false flag makes SetValidValue throw on null.
    /// </summary>
    [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
    [global::System.Runtime.Serialization.DataMember()]
    public global::System.String ReportTypeName
    {
        get
        {
            return _ReportTypeName;
        }
        set
        {
            if (_ReportTypeName != value)
            {
                this.ReportPropertyChanging("ReportTypeName");
                _ReportTypeName = StructuralObject.SetValidValue(value, false, "ReportTypeName");
                this.ReportPropertyChanged("ReportTypeName");
            }
        }
    }
    private global::System.String _ReportTypeName;
    
    /// <summary>
    /// Required but not a key member, so the setter has no equality guard and always notifies.
    /// </summary>
    [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
    [global::System.Runtime.Serialization.DataMember()]
    public global::System.Guid ServerId
    {
        get
        {
            return _ServerId;
        }
        set
        {
            this.ReportPropertyChanging("ServerId");
            _ServerId = StructuralObject.SetValidValue(value, "ServerId");
            this.ReportPropertyChanged("ServerId");
        }
    }
    private global::System.Guid _ServerId;
    
    /// <summary>
    /// Optional three-state flag, null when the factory creates the instance.
    /// </summary>
    [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
    [global::System.Runtime.Serialization.DataMember()]
    public Nullable<global::System.Boolean> Deleted
    {
        get
        {
            return _Deleted;
        }
        set
        {
            this.ReportPropertyChanging("Deleted");
            _Deleted = StructuralObject.SetValidValue(value, "Deleted");
            this.ReportPropertyChanged("Deleted");
        }
    }
    private Nullable<global::System.Boolean> _Deleted;
    
    /// <summary>
    /// Optional string. The true flag lets null through.
    /// </summary>
    [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
    [global::System.Runtime.Serialization.DataMember()]
    public global::System.String EId
    {
        get
        {
            return _EId;
        }
        set
        {
            this.ReportPropertyChanging("EId");
            _EId = StructuralObject.SetValidValue(value, true, "EId");
            this.ReportPropertyChanged("EId");
        }
    }
    private global::System.String _EId;
    
    /// <summary>
    /// Required key member here, while ReportResult.VisitId is nullable, so the factory has to be
    /// given a value.
    /// </summary>
    [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
    [global::System.Runtime.Serialization.DataMember()]
    public global::System.Guid VisitId
    {
        get
        {
            return _VisitId;
        }
        set
        {
            // Guard as for the other key members: reassigning the same Guid does nothing.
            if (_VisitId != value)
            {
                this.ReportPropertyChanging("VisitId");
                _VisitId = StructuralObject.SetValidValue(value, "VisitId");
                this.ReportPropertyChanged("VisitId");
            }
        }
    }
    private global::System.Guid _VisitId;

    #endregion
}

#endregion



#region ReportSection

[global::System.Serializable()]
[global::System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="ralvaTra.Patient.Data.PatManModel", Name="ReportSection")]
[global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
public partial class ReportSection : global::System.Data.Objects.DataClasses.EntityObject, ISyncable
{

    /// <summary>
    /// Fills the six non-nullable properties. A null template or name throws ConstraintException
    /// from SetValidValue. CreatedBy, CreatedDate, ModifiedBy and ModifiedDate stay null.
    /// </summary>
    public static ReportSection CreateReportSection(global::System.Guid reportSectionId, global::System.Int32 versionId, global::System.String name, byte[] template, global::System.Boolean readOnly, global::System.DateTime lastChanged)
    {
        ReportSection reportSection = new ReportSection();
        reportSection.ReportSectionId = reportSectionId;
        reportSection.VersionId = versionId;
        reportSection.Name = name;
        reportSection.Template = template;
        reportSection.ReadOnly = readOnly;
        reportSection.LastChanged = lastChanged;
        return reportSection;
    }

    #region Primitive Properties
    
    /// <summary>
    /// First half of a two-part entity key with VersionId. UniqueId in the sync implementation
    /// returns only this half.
    /// </summary>
    [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
    [global::System.Runtime.Serialization.DataMember()]
    public global::System.Guid ReportSectionId
    {
        get
        {
            return _ReportSectionId;
        }
        set
        {
            // Key guard: an unchanged Guid skips both notifications.
            if (_ReportSectionId != value)
            {
                this.ReportPropertyChanging("ReportSectionId");
                _ReportSectionId = StructuralObject.SetValidValue(value, "ReportSectionId");
                this.ReportPropertyChanged("ReportSectionId");
            }
        }
    }
    private global::System.Guid _ReportSectionId;
    
    /// <summary>
    /// Second key member. Two sections with the same ReportSectionId but different VersionId values
    /// are separate entities. For example, Id X with VersionId 1 and Id X with VersionId 2 are two
    /// rows.
    /// </summary>
    [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
    [global::System.Runtime.Serialization.DataMember()]
    public global::System.Int32 VersionId
    {
        get
        {
            return _VersionId;
        }
        set
        {
            // Key guard for the integer key; reassigning the current number raises nothing.
            if (_VersionId != value)
            {
                this.ReportPropertyChanging("VersionId");
                _VersionId = StructuralObject.SetValidValue(value, "VersionId");
                this.ReportPropertyChanged("VersionId");
            }
        }
    }
    private global::System.Int32 _VersionId;
    
    /// <summary>
    /// Required string. The false flag rejects null but accepts an empty string.
    /// </summary>
    [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
    [global::System.Runtime.Serialization.DataMember()]
    public global::System.String Name
    {
        get
        {
            return _Name;
        }
        set
        {
            this.ReportPropertyChanging("Name");
            _Name = StructuralObject.SetValidValue(value, false, "Name");
            this.ReportPropertyChanged("Name");
        }
    }
    private global::System.String _Name;
    
    /// <summary>
    /// Required binary property. The false flag makes a null array throw, whereas
    /// ReportResult.Template accepts null.
    /// </summary>
    [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
    [global::System.Runtime.Serialization.DataMember()]
    public byte[] Template
    {
        get
        {
            return StructuralObject.GetValidValue(_Template);
        }
        set
        {
            this.ReportPropertyChanging("Template");
            _Template = StructuralObject.SetValidValue(value, false, "Template");
            this.ReportPropertyChanged("Template");
        }
    }
    private byte[] _Template;
    
    /// <summary>
    /// Optional Guid, null after the factory runs. On ReportResult the CreatedBy property is
    /// required instead.
    /// </summary>
    [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
    [global::System.Runtime.Serialization.DataMember()]
    public Nullable<global::System.Guid> CreatedBy
    {
        get
        {
            return _CreatedBy;
        }
        set
        {
            this.ReportPropertyChanging("CreatedBy");
            _CreatedBy = StructuralObject.SetValidValue(value, "CreatedBy");
            this.ReportPropertyChanged("CreatedBy");
        }
    }
    private Nullable<global::System.Guid> _CreatedBy;
    
    /// <summary>
    /// Optional timestamp, left null by the factory.
    /// </summary>
    [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
    [global::System.Runtime.Serialization.DataMember()]
    public Nullable<global::System.DateTime> CreatedDate
    {
        get
        {
            return _CreatedDate;
        }
        set
        {
            this.ReportPropertyChanging("CreatedDate");
            _CreatedDate = StructuralObject.SetValidValue(value, "CreatedDate");
            this.ReportPropertyChanged("CreatedDate");
        }
    }
    private Nullable<global::System.DateTime> _CreatedDate;
    
    /// <summary>
    /// Optional Guid, left null by the factory.
    /// </summary>
    [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
    [global::System.Runtime.Serialization.DataMember()]
    public Nullable<global::System.Guid> ModifiedBy
    {
        get
        {
            return _ModifiedBy;
        }
        set
        {
            this.ReportPropertyChanging("ModifiedBy");
            _ModifiedBy = StructuralObject.SetValidValue(value, "ModifiedBy");
            this.ReportPropertyChanged("ModifiedBy");
        }
    }
    private Nullable<global::System.Guid> _ModifiedBy;
    
    /// <summary>
    /// Optional timestamp, left null by the factory.
    /// </summary>
    [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
    [global::System.Runtime.Serialization.DataMember()]
    public Nullable<global::System.DateTime> ModifiedDate
    {
        get
        {
            return _ModifiedDate;
        }
        set
        {
            this.ReportPropertyChanging("ModifiedDate");
            _ModifiedDate = StructuralObject.SetValidValue(value, "ModifiedDate");
            this.ReportPropertyChanged("ModifiedDate");
        }
    }
    private Nullable<global::System.DateTime> _ModifiedDate;
    
    /// <summary>
    /// Required bool. It holds false until the factory or a caller sets it.
    /// </summary>
    [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
    [global::System.Runtime.Serialization.DataMember()]
    public global::System.Boolean ReadOnly
    {
        get
        {
            return _ReadOnly;
        }
        set
        {
            this.ReportPropertyChanging("ReadOnly");
            _ReadOnly = StructuralObject.SetValidValue(value, "ReadOnly");
            this.ReportPropertyChanged("ReadOnly");
        }
    }
    private global::System.Boolean _ReadOnly;
    
    /// <summary>
    /// Backing value for LastUpdated in the sync implementation. Setting LastUpdated to null writes
    /// 1900-01-01 here.
    /// </summary>
    [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
    [global::System.Runtime.Serialization.DataMember()]
    public global::System.DateTime LastChanged
    {
        get
        {
            return _LastChanged;
        }
        set
        {
            this.ReportPropertyChanging("LastChanged");
            _LastChanged = StructuralObject.SetValidValue(value, "LastChanged");
            this.ReportPropertyChanged("LastChanged");
        }
    }
    private global::System.DateTime _LastChanged;

    #endregion
}

#endregion

#endregion

}
