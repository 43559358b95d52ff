#pragma warning disable 1591

namespace ralvaTra.Signum.Server.Data
{
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    [global::System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="SignumFENVEZADataModel", Name="AnalysisSession")]
    [global::System.Serializable()]
    public partial class AnalysisSession : global::System.Data.Objects.DataClasses.EntityObject
    {
        /// <summary>
        /// Create a new AnalysisSession object.
        /// </summary>
        /// <param name="analysisSessionId">Initial value of the AnalysisSessionId property.</param>
        /// <param name="name">Initial value of the Name property.</param>
        /// <param name="creationDate">Initial value of the CreationDate property.</param>
        /// <param name="createByUser">Initial value of the CreateByUser property.</param>
        /// <param name="examId">Initial value of the ExamId property.</param>
        public static AnalysisSession CreateAnalysisSession(global::System.Guid analysisSessionId, global::System.String name, global::System.DateTime creationDate, global::System.String createByUser, global::System.Guid examId)
        {
            AnalysisSession analysisSession = new AnalysisSession();
            analysisSession.AnalysisSessionId = analysisSessionId;
            analysisSession.Name = name;
            analysisSession.CreationDate = creationDate;
            analysisSession.CreateByUser = createByUser;
            analysisSession.ExamId = examId;
            return analysisSession;
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        public global::System.Guid AnalysisSessionId
        {
            get
            {
                return this._AnalysisSessionId;
            }
            set
            {
                if (this._AnalysisSessionId != value)
                {
                    this.OnAnalysisSessionIdChanging(value);
                    this.ReportPropertyChanging("AnalysisSessionId");
                    this._AnalysisSessionId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "AnalysisSessionId");
                    this.ReportPropertyChanged("AnalysisSessionId");
                    this.OnAnalysisSessionIdChanged();
                }
            }
        }
        private global::System.Guid _AnalysisSessionId;
        partial void OnAnalysisSessionIdChanging(global::System.Guid value);
        partial void OnAnalysisSessionIdChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.String Name
        {
            get
            {
                return this._Name;
            }
            set
            {
                this.OnNameChanging(value);
                this.ReportPropertyChanging("Name");
                this._Name = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false, "Name");
                this.ReportPropertyChanged("Name");
                this.OnNameChanged();
            }
        }
        private global::System.String _Name;
        partial void OnNameChanging(global::System.String value);
        partial void OnNameChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.DateTime CreationDate
        {
            get
            {
                return this._CreationDate;
            }
            set
            {
                this.OnCreationDateChanging(value);
                this.ReportPropertyChanging("CreationDate");
                this._CreationDate = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "CreationDate");
                this.ReportPropertyChanged("CreationDate");
                this.OnCreationDateChanged();
            }
        }
        private global::System.DateTime _CreationDate;
        partial void OnCreationDateChanging(global::System.DateTime value);
        partial void OnCreationDateChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.String CreateByUser
        {
            get
            {
                return this._CreateByUser;
            }
            set
            {
                this.OnCreateByUserChanging(value);
                this.ReportPropertyChanging("CreateByUser");
                this._CreateByUser = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false, "CreateByUser");
                this.ReportPropertyChanged("CreateByUser");
                this.OnCreateByUserChanged();
            }
        }
        private global::System.String _CreateByUser;
        partial void OnCreateByUserChanging(global::System.String value);
        partial void OnCreateByUserChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.Guid ExamId
        {
            get
            {
                return this._ExamId;
            }
            set
            {
                this.OnExamIdChanging(value);
                this.ReportPropertyChanging("ExamId");
                this._ExamId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "ExamId");
                this.ReportPropertyChanged("ExamId");
                this.OnExamIdChanged();
            }
        }
        private global::System.Guid _ExamId;
        partial void OnExamIdChanging(global::System.Guid value);
        partial void OnExamIdChanged();
    }
    
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    [global::System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="SignumFENVEZADataModel", Name="Context")]
    [global::System.Serializable()]
    public partial class Context : global::System.Data.Objects.DataClasses.EntityObject
    {
        /// <summary>
        /// Create a new Context object.
        /// </summary>
        /// <param name="contextId">Initial value of the ContextId property.</param>
        /// <param name="contextTypeId">Initial value of the ContextTypeId property.</param>
        public static Context CreateContext(global::System.Guid contextId, global::System.Guid contextTypeId)
        {
            Context context = new Context();
            context.ContextId = contextId;
            context.ContextTypeId = contextTypeId;
            return context;
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        public global::System.Guid ContextId
        {
            get
            {
                return this._ContextId;
            }
            set
            {
                if (this._ContextId != value)
                {
                    this.OnContextIdChanging(value);
                    this.ReportPropertyChanging("ContextId");
                    this._ContextId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "ContextId");
                    this.ReportPropertyChanged("ContextId");
                    this.OnContextIdChanged();
                }
            }
        }
        private global::System.Guid _ContextId;
        partial void OnContextIdChanging(global::System.Guid value);
        partial void OnContextIdChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.Guid ContextTypeId
        {
            get
            {
                return this._ContextTypeId;
            }
            set
            {
                this.OnContextTypeIdChanging(value);
                this.ReportPropertyChanging("ContextTypeId");
                this._ContextTypeId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "ContextTypeId");
                this.ReportPropertyChanged("ContextTypeId");
                this.OnContextTypeIdChanged();
            }
        }
        private global::System.Guid _ContextTypeId;
        partial void OnContextTypeIdChanging(global::System.Guid value);
        partial void OnContextTypeIdChanged();
    }
    
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    [global::System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="SignumFENVEZADataModel", Name="Description")]
    [global::System.Serializable()]
    public partial class Description : global::System.Data.Objects.DataClasses.EntityObject
    {
        /// <summary>
        /// Create a new Description object.
        /// </summary>
        /// <param name="segmentId">Initial value of the SegmentId property.</param>
        /// <param name="channelIndex">Initial value of the ChannelIndex property.</param>
        /// <param name="numerator">Initial value of the Numerator property.</param>
        /// <param name="denominator">Initial value of the Denominator property.</param>
        /// <param name="offset">Initial value of the Offset property.</param>
        /// <param name="resolution">Initial value of the Resolution property.</param>
        /// <param name="labelName">Initial value of the LabelName property.</param>
        /// <param name="datasourceId">Initial value of the DatasourceId property.</param>
        /// <param name="dataType">Initial value of the DataType property.</param>
        public static Description CreateDescription(global::System.Guid segmentId, global::System.Int16 channelIndex, global::System.Int32 numerator, global::System.Int32 denominator, global::System.Double offset, global::System.Double resolution, global::System.String labelName, global::System.Guid datasourceId, global::System.String dataType)
        {
            Description description = new Description();
            description.SegmentId = segmentId;
            description.ChannelIndex = channelIndex;
            description.Numerator = numerator;
            description.Denominator = denominator;
            description.Offset = offset;
            description.Resolution = resolution;
            description.LabelName = labelName;
            description.DatasourceId = datasourceId;
            description.DataType = dataType;
            return description;
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        public global::System.Guid SegmentId
        {
            get
            {
                return this._SegmentId;
            }
            set
            {
                if (this._SegmentId != value)
                {
                    this.OnSegmentIdChanging(value);
                    this.ReportPropertyChanging("SegmentId");
                    this._SegmentId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "SegmentId");
                    this.ReportPropertyChanged("SegmentId");
                    this.OnSegmentIdChanged();
                }
            }
        }
        private global::System.Guid _SegmentId;
        partial void OnSegmentIdChanging(global::System.Guid value);
        partial void OnSegmentIdChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        public global::System.Int16 ChannelIndex
        {
            get
            {
                return this._ChannelIndex;
            }
            set
            {
                if (this._ChannelIndex != value)
                {
                    this.OnChannelIndexChanging(value);
                    this.ReportPropertyChanging("ChannelIndex");
                    this._ChannelIndex = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "ChannelIndex");
                    this.ReportPropertyChanged("ChannelIndex");
                    this.OnChannelIndexChanged();
                }
            }
        }
        private global::System.Int16 _ChannelIndex;
        partial void OnChannelIndexChanging(global::System.Int16 value);
        partial void OnChannelIndexChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.Int32 Numerator
        {
            get
            {
                return this._Numerator;
            }
            set
            {
                this.OnNumeratorChanging(value);
                this.ReportPropertyChanging("Numerator");
                this._Numerator = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "Numerator");
                this.ReportPropertyChanged("Numerator");
                this.OnNumeratorChanged();
            }
        }
        private global::System.Int32 _Numerator;
        partial void OnNumeratorChanging(global::System.Int32 value);
        partial void OnNumeratorChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.Int32 Denominator
        {
            get
            {
                return this._Denominator;
            }
            set
            {
                this.OnDenominatorChanging(value);
                this.ReportPropertyChanging("Denominator");
                this._Denominator = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "Denominator");
                this.ReportPropertyChanged("Denominator");
                this.OnDenominatorChanged();
            }
        }
        private global::System.Int32 _Denominator;
        partial void OnDenominatorChanging(global::System.Int32 value);
        partial void OnDenominatorChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.Double Offset
        {
            get
            {
                return this._Offset;
            }
            set
            {
                this.OnOffsetChanging(value);
                this.ReportPropertyChanging("Offset");
                this._Offset = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "Offset");
                this.ReportPropertyChanged("Offset");
                this.OnOffsetChanged();
            }
        }
        private global::System.Double _Offset;
        partial void OnOffsetChanging(global::System.Double value);
        partial void OnOffsetChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.Double Resolution
        {
            get
            {
                return this._Resolution;
            }
            set
            {
                this.OnResolutionChanging(value);
                this.ReportPropertyChanging("Resolution");
                this._Resolution = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "Resolution");
                this.ReportPropertyChanged("Resolution");
                this.OnResolutionChanged();
            }
        }
        private global::System.Double _Resolution;
        partial void OnResolutionChanging(global::System.Double value);
        partial void OnResolutionChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.String LabelName
        {
            get
            {
                return this._LabelName;
            }
            set
            {
                this.OnLabelNameChanging(value);
                this.ReportPropertyChanging("LabelName");
                this._LabelName = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false, "LabelName");
                this.ReportPropertyChanged("LabelName");
                this.OnLabelNameChanged();
            }
        }
        private global::System.String _LabelName;
        partial void OnLabelNameChanging(global::System.String value);
        partial void OnLabelNameChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.Guid DatasourceId
        {
            get
            {
                return this._DatasourceId;
            }
            set
            {
                this.OnDatasourceIdChanging(value);
                this.ReportPropertyChanging("DatasourceId");
                this._DatasourceId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "DatasourceId");
                this.ReportPropertyChanged("DatasourceId");
                this.OnDatasourceIdChanged();
            }
        }
        private global::System.Guid _DatasourceId;
        partial void OnDatasourceIdChanging(global::System.Guid value);
        partial void OnDatasourceIdChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.String DataType
        {
            get
            {
                return this._DataType;
            }
            set
            {
                this.OnDataTypeChanging(value);
                this.ReportPropertyChanging("DataType");
                this._DataType = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false, "DataType");
                this.ReportPropertyChanged("DataType");
                this.OnDataTypeChanged();
            }
        }
        private global::System.String _DataType;
        partial void OnDataTypeChanging(global::System.String value);
        partial void OnDataTypeChanged();
    }
    
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    [global::System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="SignumFENVEZADataModel", Name="EventType")]
    [global::System.Serializable()]
    public partial class EventType : global::System.Data.Objects.DataClasses.EntityObject
    {
        /// <summary>
        /// Create a new EventType object.
        /// </summary>
        /// <param name="eventTypeId">Initial value of the EventTypeId property.</param>
        /// <param name="eventCategoryId">Initial value of the EventCategoryId property.</param>
        /// <param name="eventPriorityId">Initial value of the EventPriorityId property.</param>
        /// <param name="abbrevation">Initial value of the Abbrevation property.</param>
        /// <param name="description">Initial value of the Description property.</param>
        /// <param name="color">Initial value of the Color property.</param>
        /// <param name="duration">Initial value of the Duration property.</param>
        /// <param name="security">Initial value of the Security property.</param>
        /// <param name="editType">Initial value of the EditType property.</param>
        /// <param name="hidden">Initial value of the Hidden property.</param>
        /// <param name="labelName">Initial value of the LabelName property.</param>
        /// <param name="linkToMontage">Initial value of the LinkToMontage property.</param>
        /// <param name="quickInsertDuration">Initial value of the QuickInsertDuration property.</param>
        /// <param name="numericalType">Initial value of the NumericalType property.</param>
        /// <param name="defaultValue">Initial value of the DefaultValue property.</param>
        /// <param name="numericalMin">Initial value of the NumericalMin property.</param>
        /// <param name="numericalMax">Initial value of the NumericalMax property.</param>
        /// <param name="enumeration">Initial value of the Enumeration property.</param>
        /// <param name="annotation">Initial value of the Annotation property.</param>
        public static EventType CreateEventType(global::System.Guid eventTypeId, global::System.Int32 eventCategoryId, global::System.Int32 eventPriorityId, global::System.String abbrevation, global::System.String description, global::System.Int32 color, global::System.Boolean duration, global::System.Int32 security, global::System.Int32 editType, global::System.Boolean hidden, global::System.String labelName, global::System.Boolean linkToMontage, global::System.Double quickInsertDuration, global::System.Int32 numericalType, global::System.Double defaultValue, global::System.Double numericalMin, global::System.Double numericalMax, global::System.String enumeration, global::System.Boolean annotation)
        {
            EventType eventType = new EventType();
            eventType.EventTypeId = eventTypeId;
            eventType.EventCategoryId = eventCategoryId;
            eventType.EventPriorityId = eventPriorityId;
            eventType.Abbrevation = abbrevation;
            eventType.Description = description;
            eventType.Color = color;
            eventType.Duration = duration;
            eventType.Security = security;
            eventType.EditType = editType;
            eventType.Hidden = hidden;
            eventType.LabelName = labelName;
            eventType.LinkToMontage = linkToMontage;
            eventType.QuickInsertDuration = quickInsertDuration;
            eventType.NumericalType = numericalType;
            eventType.DefaultValue = defaultValue;
            eventType.NumericalMin = numericalMin;
            eventType.NumericalMax = numericalMax;
            eventType.Enumeration = enumeration;
            eventType.Annotation = annotation;
            return eventType;
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        public global::System.Guid EventTypeId
        {
            get
            {
                return this._EventTypeId;
            }
            set
            {
                if (this._EventTypeId != value)
                {
                    this.OnEventTypeIdChanging(value);
                    this.ReportPropertyChanging("EventTypeId");
                    this._EventTypeId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "EventTypeId");
                    this.ReportPropertyChanged("EventTypeId");
                    this.OnEventTypeIdChanged();
                }
            }
        }
        private global::System.Guid _EventTypeId;
        partial void OnEventTypeIdChanging(global::System.Guid value);
        partial void OnEventTypeIdChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.Int32 EventCategoryId
        {
            get
            {
                return this._EventCategoryId;
            }
            set
            {
                this.OnEventCategoryIdChanging(value);
                this.ReportPropertyChanging("EventCategoryId");
                this._EventCategoryId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "EventCategoryId");
                this.ReportPropertyChanged("EventCategoryId");
                this.OnEventCategoryIdChanged();
            }
        }
        private global::System.Int32 _EventCategoryId;
        partial void OnEventCategoryIdChanging(global::System.Int32 value);
        partial void OnEventCategoryIdChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.Int32 EventPriorityId
        {
            get
            {
                return this._EventPriorityId;
            }
            set
            {
                this.OnEventPriorityIdChanging(value);
                this.ReportPropertyChanging("EventPriorityId");
                this._EventPriorityId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "EventPriorityId");
                this.ReportPropertyChanged("EventPriorityId");
                this.OnEventPriorityIdChanged();
            }
        }
        private global::System.Int32 _EventPriorityId;
        partial void OnEventPriorityIdChanging(global::System.Int32 value);
        partial void OnEventPriorityIdChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.String Abbrevation
        {
            get
            {
                return this._Abbrevation;
            }
            set
            {
                this.OnAbbrevationChanging(value);
                this.ReportPropertyChanging("Abbrevation");
                this._Abbrevation = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false, "Abbrevation");
                this.ReportPropertyChanged("Abbrevation");
                this.OnAbbrevationChanged();
            }
        }
        private global::System.String _Abbrevation;
        partial void OnAbbrevationChanging(global::System.String value);
        partial void OnAbbrevationChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.String Description
        {
            get
            {
                return this._Description;
            }
            set
            {
                this.OnDescriptionChanging(value);
                this.ReportPropertyChanging("Description");
                this._Description = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false, "Description");
                this.ReportPropertyChanged("Description");
                this.OnDescriptionChanged();
            }
        }
        private global::System.String _Description;
        partial void OnDescriptionChanging(global::System.String value);
        partial void OnDescriptionChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.Int32 Color
        {
            get
            {
                return this._Color;
            }
            set
            {
                this.OnColorChanging(value);
                this.ReportPropertyChanging("Color");
                this._Color = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "Color");
                this.ReportPropertyChanged("Color");
                this.OnColorChanged();
            }
        }
        private global::System.Int32 _Color;
        partial void OnColorChanging(global::System.Int32 value);
        partial void OnColorChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.Boolean Duration
        {
            get
            {
                return this._Duration;
            }
            set
            {
                this.OnDurationChanging(value);
                this.ReportPropertyChanging("Duration");
                this._Duration = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "Duration");
                this.ReportPropertyChanged("Duration");
                this.OnDurationChanged();
            }
        }
        private global::System.Boolean _Duration;
        partial void OnDurationChanging(global::System.Boolean value);
        partial void OnDurationChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.Int32 Security
        {
            get
            {
                return this._Security;
            }
            set
            {
                this.OnSecurityChanging(value);
                this.ReportPropertyChanging("Security");
                this._Security = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "Security");
                this.ReportPropertyChanged("Security");
                this.OnSecurityChanged();
            }
        }
        private global::System.Int32 _Security;
        partial void OnSecurityChanging(global::System.Int32 value);
        partial void OnSecurityChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.Int32 EditType
        {
            get
            {
                return this._EditType;
            }
            set
            {
                this.OnEditTypeChanging(value);
                this.ReportPropertyChanging("EditType");
                this._EditType = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "EditType");
                this.ReportPropertyChanged("EditType");
                this.OnEditTypeChanged();
            }
        }
        private global::System.Int32 _EditType;
        partial void OnEditTypeChanging(global::System.Int32 value);
        partial void OnEditTypeChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.Boolean Hidden
        {
            get
            {
                return this._Hidden;
            }
            set
            {
                this.OnHiddenChanging(value);
                this.ReportPropertyChanging("Hidden");
                this._Hidden = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "Hidden");
                this.ReportPropertyChanged("Hidden");
                this.OnHiddenChanged();
            }
        }
        private global::System.Boolean _Hidden;
        partial void OnHiddenChanging(global::System.Boolean value);
        partial void OnHiddenChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.String LabelName
        {
            get
            {
                return this._LabelName;
            }
            set
            {
                this.OnLabelNameChanging(value);
                this.ReportPropertyChanging("LabelName");
                this._LabelName = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false, "LabelName");
                this.ReportPropertyChanged("LabelName");
                this.OnLabelNameChanged();
            }
        }
        private global::System.String _LabelName;
        partial void OnLabelNameChanging(global::System.String value);
        partial void OnLabelNameChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.Boolean LinkToMontage
        {
            get
            {
                return this._LinkToMontage;
            }
            set
            {
                this.OnLinkToMontageChanging(value);
                this.ReportPropertyChanging("LinkToMontage");
                this._LinkToMontage = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "LinkToMontage");
                this.ReportPropertyChanged("LinkToMontage");
                this.OnLinkToMontageChanged();
            }
        }
        private global::System.Boolean _LinkToMontage;
        partial void OnLinkToMontageChanging(global::System.Boolean value);
        partial void OnLinkToMontageChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.Double QuickInsertDuration
        {
            get
            {
                return this._QuickInsertDuration;
            }
            set
            {
                this.OnQuickInsertDurationChanging(value);
                this.ReportPropertyChanging("QuickInsertDuration");
                this._QuickInsertDuration = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "QuickInsertDuration");
                this.ReportPropertyChanged("QuickInsertDuration");
                this.OnQuickInsertDurationChanged();
            }
        }
        private global::System.Double _QuickInsertDuration;
        partial void OnQuickInsertDurationChanging(global::System.Double value);
        partial void OnQuickInsertDurationChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.Int32 NumericalType
        {
            get
            {
                return this._NumericalType;
            }
            set
            {
                this.OnNumericalTypeChanging(value);
                this.ReportPropertyChanging("NumericalType");
                this._NumericalType = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "NumericalType");
                this.ReportPropertyChanged("NumericalType");
                this.OnNumericalTypeChanged();
            }
        }
        private global::System.Int32 _NumericalType;
        partial void OnNumericalTypeChanging(global::System.Int32 value);
        partial void OnNumericalTypeChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.Double DefaultValue
        {
            get
            {
                return this._DefaultValue;
            }
            set
            {
                this.OnDefaultValueChanging(value);
                this.ReportPropertyChanging("DefaultValue");
                this._DefaultValue = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "DefaultValue");
                this.ReportPropertyChanged("DefaultValue");
                this.OnDefaultValueChanged();
            }
        }
        private global::System.Double _DefaultValue;
        partial void OnDefaultValueChanging(global::System.Double value);
        partial void OnDefaultValueChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.Double NumericalMin
        {
            get
            {
                return this._NumericalMin;
            }
            set
            {
                this.OnNumericalMinChanging(value);
                this.ReportPropertyChanging("NumericalMin");
                this._NumericalMin = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "NumericalMin");
                this.ReportPropertyChanged("NumericalMin");
                this.OnNumericalMinChanged();
            }
        }
        private global::System.Double _NumericalMin;
        partial void OnNumericalMinChanging(global::System.Double value);
        partial void OnNumericalMinChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.Double NumericalMax
        {
            get
            {
                return this._NumericalMax;
            }
            set
            {
                this.OnNumericalMaxChanging(value);
                this.ReportPropertyChanging("NumericalMax");
                this._NumericalMax = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "NumericalMax");
                this.ReportPropertyChanged("NumericalMax");
                this.OnNumericalMaxChanged();
            }
        }
        private global::System.Double _NumericalMax;
        partial void OnNumericalMaxChanging(global::System.Double value);
        partial void OnNumericalMaxChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.String Enumeration
        {
            get
            {
                return this._Enumeration;
            }
            set
            {
                this.OnEnumerationChanging(value);
                this.ReportPropertyChanging("Enumeration");
                this._Enumeration = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false, "Enumeration");
                this.ReportPropertyChanged("Enumeration");
                this.OnEnumerationChanged();
            }
        }
        private global::System.String _Enumeration;
        partial void OnEnumerationChanging(global::System.String value);
        partial void OnEnumerationChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.Boolean Annotation
        {
            get
            {
                return this._Annotation;
            }
            set
            {
                this.OnAnnotationChanging(value);
                this.ReportPropertyChanging("Annotation");
                this._Annotation = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "Annotation");
                this.ReportPropertyChanged("Annotation");
                this.OnAnnotationChanged();
            }
        }
        private global::System.Boolean _Annotation;
        partial void OnAnnotationChanging(global::System.Boolean value);
        partial void OnAnnotationChanged();
    }
    
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    [global::System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="SignumFENVEZADataModel", Name="Exam")]
    [global::System.Serializable()]
    public partial class Exam : global::System.Data.Objects.DataClasses.EntityObject
    {
        /// <summary>
        /// Create a new Exam object.
        /// </summary>
        /// <param name="examId">Initial value of the ExamId property.</param>
        /// <param name="asRecordedAnalysisSessionId">Initial value of the AsRecordedAnalysisSessionId property.</param>
        public static Exam CreateExam(global::System.Guid examId, global::System.Guid asRecordedAnalysisSessionId)
        {
            Exam exam = new Exam();
            exam.ExamId = examId;
            exam.AsRecordedAnalysisSessionId = asRecordedAnalysisSessionId;
            return exam;
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        public global::System.Guid ExamId
        {
            get
            {
                return this._ExamId;
            }
            set
            {
                if (this._ExamId != value)
                {
                    this.OnExamIdChanging(value);
                    this.ReportPropertyChanging("ExamId");
                    this._ExamId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "ExamId");
                    this.ReportPropertyChanged("ExamId");
                    this.OnExamIdChanged();
                }
            }
        }
        private global::System.Guid _ExamId;
        partial void OnExamIdChanging(global::System.Guid value);
        partial void OnExamIdChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.Guid AsRecordedAnalysisSessionId
        {
            get
            {
                return this._AsRecordedAnalysisSessionId;
            }
            set
            {
                this.OnAsRecordedAnalysisSessionIdChanging(value);
                this.ReportPropertyChanging("AsRecordedAnalysisSessionId");
                this._AsRecordedAnalysisSessionId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "AsRecordedAnalysisSessionId");
                this.ReportPropertyChanged("AsRecordedAnalysisSessionId");
                this.OnAsRecordedAnalysisSessionIdChanged();
            }
        }
        private global::System.Guid _AsRecordedAnalysisSessionId;
        partial void OnAsRecordedAnalysisSessionIdChanging(global::System.Guid value);
        partial void OnAsRecordedAnalysisSessionIdChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("SignumFENVEZADataModel", "FK_AnalysisSession_Exam", "AnalysisSession")]
        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        [global::System.Xml.Serialization.SoapIgnoreAttribute()]
        public global::System.Data.Objects.DataClasses.EntityCollection<global::ralvaTra.Signum.Server.Data.AnalysisSession> AnalysisSessions
        {
            get
            {
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<global::ralvaTra.Signum.Server.Data.AnalysisSession>("SignumFENVEZADataModel.FK_AnalysisSession_Exam", "AnalysisSession");
            }
            set
            {
                if ((value != null))
                {
                    ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<global::ralvaTra.Signum.Server.Data.AnalysisSession>("SignumFENVEZADataModel.FK_AnalysisSession_Exam", "AnalysisSession", value);
                }
            }
        }

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("SignumFENVEZADataModel", "FK_LabelParameter_Exam", "LabelParameter")]
        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        [global::System.Xml.Serialization.SoapIgnoreAttribute()]
        public global::System.Data.Objects.DataClasses.EntityCollection<global::ralvaTra.Signum.Server.Data.LabelParameter> LabelParameters
        {
            get
            {
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<global::ralvaTra.Signum.Server.Data.LabelParameter>("SignumFENVEZADataModel.FK_LabelParameter_Exam", "LabelParameter");
            }
            set
            {
                if ((value != null))
                {
                    ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<global::ralvaTra.Signum.Server.Data.LabelParameter>("SignumFENVEZADataModel.FK_LabelParameter_Exam", "LabelParameter", value);
                }
            }
        }

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("SignumFENVEZADataModel", "FK_OverviewSetup_Exam", "OverviewSetup")]
        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        [global::System.Xml.Serialization.SoapIgnoreAttribute()]
        public global::System.Data.Objects.DataClasses.EntityCollection<global::ralvaTra.Signum.Server.Data.OverviewSetup> OverviewSetups
        {
            get
            {
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<global::ralvaTra.Signum.Server.Data.OverviewSetup>("SignumFENVEZADataModel.FK_OverviewSetup_Exam", "OverviewSetup");
            }
            set
            {
                if ((value != null))
                {
                    ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<global::ralvaTra.Signum.Server.Data.OverviewSetup>("SignumFENVEZADataModel.FK_OverviewSetup_Exam", "OverviewSetup", value);
                }
            }
        }

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        [global::System.Xml.Serialization.SoapIgnoreAttribute()]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("SignumFENVEZADataModel", "FK_segment_exam", "Segment")]
        public global::System.Data.Objects.DataClasses.EntityCollection<global::ralvaTra.Signum.Server.Data.Segment> Segments
        {
            get
            {
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<global::ralvaTra.Signum.Server.Data.Segment>("SignumFENVEZADataModel.FK_segment_exam", "Segment");
            }
            set
            {
                if ((value != null))
                {
                    ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<global::ralvaTra.Signum.Server.Data.Segment>("SignumFENVEZADataModel.FK_segment_exam", "Segment", value);
                }
            }
        }

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("SignumFENVEZADataModel", "FK_TransformationParameter2_Exam", "TransformationParameter")]
        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        [global::System.Xml.Serialization.SoapIgnoreAttribute()]
        public global::System.Data.Objects.DataClasses.EntityCollection<global::ralvaTra.Signum.Server.Data.TransformationParameter> TransformationParameters
        {
            get
            {
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<global::ralvaTra.Signum.Server.Data.TransformationParameter>("SignumFENVEZADataModel.FK_TransformationParameter2_Exam", "TransformationParameter");
            }
            set
            {
                if ((value != null))
                {
                    ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<global::ralvaTra.Signum.Server.Data.TransformationParameter>("SignumFENVEZADataModel.FK_TransformationParameter2_Exam", "TransformationParameter", value);
                }
            }
        }
    }
    
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    [global::System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="SignumFENVEZADataModel", Name="ExamDataset")]
    [global::System.Serializable()]
    public partial class ExamDataset : global::System.Data.Objects.DataClasses.EntityObject
    {
        /// <summary>
        /// Create a new ExamDataset object.
        /// </summary>
        /// <param name="examId">Initial value of the ExamId property.</param>
        /// <param name="labelParameterId">Initial value of the LabelParameterId property.</param>
        public static ExamDataset CreateExamDataset(global::System.Guid examId, global::System.Guid labelParameterId)
        {
            ExamDataset examDataset = new ExamDataset();
            examDataset.ExamId = examId;
            examDataset.LabelParameterId = labelParameterId;
            return examDataset;
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.Guid ExamId
        {
            get
            {
                return this._ExamId;
            }
            set
            {
                this.OnExamIdChanging(value);
                this.ReportPropertyChanging("ExamId");
                this._ExamId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "ExamId");
                this.ReportPropertyChanged("ExamId");
                this.OnExamIdChanged();
            }
        }
        private global::System.Guid _ExamId;
        partial void OnExamIdChanging(global::System.Guid value);
        partial void OnExamIdChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        public global::System.Guid LabelParameterId
        {
            get
            {
                return this._LabelParameterId;
            }
            set
            {
                if (this._LabelParameterId != value)
                {
                    this.OnLabelParameterIdChanging(value);
                    this.ReportPropertyChanging("LabelParameterId");
                    this._LabelParameterId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "LabelParameterId");
                    this.ReportPropertyChanged("LabelParameterId");
                    this.OnLabelParameterIdChanged();
                }
            }
        }
        private global::System.Guid _LabelParameterId;
        partial void OnLabelParameterIdChanging(global::System.Guid value);
        partial void OnLabelParameterIdChanged();
    }
    
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    [global::System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="SignumFENVEZADataModel", Name="FilterGroup")]
    [global::System.Serializable()]
    public partial class FilterGroup : global::System.Data.Objects.DataClasses.EntityObject
    {
        /// <summary>
        /// Create a new FilterGroup object.
        /// </summary>
        /// <param name="filterGroupId">Initial value of the FilterGroupId property.</param>
        public static FilterGroup CreateFilterGroup(global::System.Guid filterGroupId)
        {
            FilterGroup filterGroup = new FilterGroup();
            filterGroup.FilterGroupId = filterGroupId;
            return filterGroup;
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        public global::System.Guid FilterGroupId
        {
            get
            {
                return this._FilterGroupId;
            }
            set
            {
                if (this._FilterGroupId != value)
                {
                    this.OnFilterGroupIdChanging(value);
                    this.ReportPropertyChanging("FilterGroupId");
                    this._FilterGroupId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "FilterGroupId");
                    this.ReportPropertyChanged("FilterGroupId");
                    this.OnFilterGroupIdChanged();
                }
            }
        }
        private global::System.Guid _FilterGroupId;
        partial void OnFilterGroupIdChanging(global::System.Guid value);
        partial void OnFilterGroupIdChanged();
    }
}
#pragma warning restore 1591
