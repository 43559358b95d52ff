namespace ralvaTra.Signum.Server.Data
{
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [global::System.Serializable()]
    [global::System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="SignumFENVEZADataModel", Name="Job")]
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    public partial class Job : global::System.Data.Objects.DataClasses.EntityObject
    {
        /// <summary>
        /// Create a new Job object.
        /// </summary>
        /// <param name="jobId">Initial value of the JobId property.</param>
        /// <param name="examId">Initial value of the ExamId property.</param>
        /// <param name="jobTypeId">Initial value of the JobTypeId property.</param>
        /// <param name="dateInitiated">Initial value of the DateInitiated property.</param>
        /// <param name="status">Initial value of the Status property.</param>
        /// <param name="statusParameter">Initial value of the StatusParameter property.</param>
        /// <param name="lastChanged">Initial value of the LastChanged property.</param>
        public static Job CreateJob(global::System.Guid jobId, global::System.Guid examId, global::System.Guid jobTypeId, global::System.DateTime dateInitiated, int status, int statusParameter, global::System.DateTime lastChanged)
        {
            Job job = new Job();
            job.JobId = jobId;
            job.ExamId = examId;
            job.JobTypeId = jobTypeId;
            job.DateInitiated = dateInitiated;
            job.Status = status;
            job.StatusParameter = statusParameter;
            job.LastChanged = lastChanged;
            return job;
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Guid JobId
        {
            get
            {
                return this._JobId;
            }
            set
            {
                if (this._JobId != value)
                {
                    this.OnJobIdChanging(value);
                    this.ReportPropertyChanging("JobId");
                    this._JobId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "JobId");
                    this.ReportPropertyChanged("JobId");
                    this.OnJobIdChanged();
                }
            }
        }
        private global::System.Guid _JobId;
        partial void OnJobIdChanging(global::System.Guid value);
        partial void OnJobIdChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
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
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Guid JobTypeId
        {
            get
            {
                return this._JobTypeId;
            }
            set
            {
                this.OnJobTypeIdChanging(value);
                this.ReportPropertyChanging("JobTypeId");
                this._JobTypeId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "JobTypeId");
                this.ReportPropertyChanged("JobTypeId");
                this.OnJobTypeIdChanged();
            }
        }
        private global::System.Guid _JobTypeId;
        partial void OnJobTypeIdChanging(global::System.Guid value);
        partial void OnJobTypeIdChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string Parameters
        {
            get
            {
                return this._Parameters;
            }
            set
            {
                this.OnParametersChanging(value);
                this.ReportPropertyChanging("Parameters");
                this._Parameters = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, true, "Parameters");
                this.ReportPropertyChanged("Parameters");
                this.OnParametersChanged();
            }
        }
        private string _Parameters;
        partial void OnParametersChanging(string value);
        partial void OnParametersChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.DateTime DateInitiated
        {
            get
            {
                return this._DateInitiated;
            }
            set
            {
                this.OnDateInitiatedChanging(value);
                this.ReportPropertyChanging("DateInitiated");
                this._DateInitiated = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "DateInitiated");
                this.ReportPropertyChanged("DateInitiated");
                this.OnDateInitiatedChanged();
            }
        }
        private global::System.DateTime _DateInitiated;
        partial void OnDateInitiatedChanging(global::System.DateTime value);
        partial void OnDateInitiatedChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Nullable<global::System.DateTime> DateCompleted
        {
            get
            {
                return this._DateCompleted;
            }
            set
            {
                this.OnDateCompletedChanging(value);
                this.ReportPropertyChanging("DateCompleted");
                this._DateCompleted = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "DateCompleted");
                this.ReportPropertyChanged("DateCompleted");
                this.OnDateCompletedChanged();
            }
        }
        private global::System.Nullable<global::System.DateTime> _DateCompleted;
        partial void OnDateCompletedChanging(global::System.Nullable<global::System.DateTime> value);
        partial void OnDateCompletedChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public int Status
        {
            get
            {
                return this._Status;
            }
            set
            {
                this.OnStatusChanging(value);
                this.ReportPropertyChanging("Status");
                this._Status = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "Status");
                this.ReportPropertyChanged("Status");
                this.OnStatusChanged();
            }
        }
        private int _Status;
        partial void OnStatusChanging(int value);
        partial void OnStatusChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public int StatusParameter
        {
            get
            {
                return this._StatusParameter;
            }
            set
            {
                this.OnStatusParameterChanging(value);
                this.ReportPropertyChanging("StatusParameter");
                this._StatusParameter = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "StatusParameter");
                this.ReportPropertyChanged("StatusParameter");
                this.OnStatusParameterChanged();
            }
        }
        private int _StatusParameter;
        partial void OnStatusParameterChanging(int value);
        partial void OnStatusParameterChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.DateTime LastChanged
        {
            get
            {
                return this._LastChanged;
            }
            set
            {
                this.OnLastChangedChanging(value);
                this.ReportPropertyChanging("LastChanged");
                this._LastChanged = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "LastChanged");
                this.ReportPropertyChanged("LastChanged");
                this.OnLastChangedChanged();
            }
        }
        private global::System.DateTime _LastChanged;
        partial void OnLastChangedChanging(global::System.DateTime value);
        partial void OnLastChangedChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string ErrorMessage
        {
            get
            {
                return this._ErrorMessage;
            }
            set
            {
                this.OnErrorMessageChanging(value);
                this.ReportPropertyChanging("ErrorMessage");
                this._ErrorMessage = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, true, "ErrorMessage");
                this.ReportPropertyChanged("ErrorMessage");
                this.OnErrorMessageChanged();
            }
        }
        private string _ErrorMessage;
        partial void OnErrorMessageChanging(string value);
        partial void OnErrorMessageChanged();
    }
    
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [global::System.Serializable()]
    [global::System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="SignumFENVEZADataModel", Name="JobType")]
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    public partial class JobType : global::System.Data.Objects.DataClasses.EntityObject
    {
        /// <summary>
        /// Create a new JobType object.
        /// </summary>
        /// <param name="jobTypeId">Initial value of the JobTypeId property.</param>
        /// <param name="name">Initial value of the Name property.</param>
        /// <param name="object">Initial value of the Object property.</param>
        public static JobType CreateJobType(global::System.Guid jobTypeId, string name, string @object)
        {
            JobType jobType = new JobType();
            jobType.JobTypeId = jobTypeId;
            jobType.Name = name;
            jobType.Object = @object;
            return jobType;
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Guid JobTypeId
        {
            get
            {
                return this._JobTypeId;
            }
            set
            {
                if (this._JobTypeId != value)
                {
                    this.OnJobTypeIdChanging(value);
                    this.ReportPropertyChanging("JobTypeId");
                    this._JobTypeId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "JobTypeId");
                    this.ReportPropertyChanged("JobTypeId");
                    this.OnJobTypeIdChanged();
                }
            }
        }
        private global::System.Guid _JobTypeId;
        partial void OnJobTypeIdChanging(global::System.Guid value);
        partial void OnJobTypeIdChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string Name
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
        private string _Name;
        partial void OnNameChanging(string value);
        partial void OnNameChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string Object
        {
            get
            {
                return this._Object;
            }
            set
            {
                this.OnObjectChanging(value);
                this.ReportPropertyChanging("Object");
                this._Object = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false, "Object");
                this.ReportPropertyChanged("Object");
                this.OnObjectChanged();
            }
        }
        private string _Object;
        partial void OnObjectChanging(string value);
        partial void OnObjectChanged();
    }
    
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [global::System.Serializable()]
    [global::System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="SignumFENVEZADataModel", Name="Label")]
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    public partial class Label : global::System.Data.Objects.DataClasses.EntityObject
    {
        /// <summary>
        /// Create a new Label object.
        /// </summary>
        /// <param name="name">Initial value of the Name property.</param>
        public static Label CreateLabel(string name)
        {
            Label label = new Label();
            label.Name = name;
            return label;
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string Name
        {
            get
            {
                return this._Name;
            }
            set
            {
                if (this._Name != value)
                {
                    this.OnNameChanging(value);
                    this.ReportPropertyChanging("Name");
                    this._Name = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false, "Name");
                    this.ReportPropertyChanged("Name");
                    this.OnNameChanged();
                }
            }
        }
        private string _Name;
        partial void OnNameChanging(string value);
        partial void OnNameChanged();
    }
    
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [global::System.Serializable()]
    [global::System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="SignumFENVEZADataModel", Name="LabelCombination")]
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    public partial class LabelCombination : global::System.Data.Objects.DataClasses.EntityObject
    {
        /// <summary>
        /// Create a new LabelCombination object.
        /// </summary>
        /// <param name="combinationLabel">Initial value of the CombinationLabel property.</param>
        /// <param name="labelName">Initial value of the LabelName property.</param>
        /// <param name="datablockId">Initial value of the DatablockId property.</param>
        /// <param name="weight">Initial value of the Weight property.</param>
        public static LabelCombination CreateLabelCombination(string combinationLabel, string labelName, global::System.Guid datablockId, double weight)
        {
            LabelCombination labelCombination = new LabelCombination();
            labelCombination.CombinationLabel = combinationLabel;
            labelCombination.LabelName = labelName;
            labelCombination.DatablockId = datablockId;
            labelCombination.Weight = weight;
            return labelCombination;
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string CombinationLabel
        {
            get
            {
                return this._CombinationLabel;
            }
            set
            {
                if (this._CombinationLabel != value)
                {
                    this.OnCombinationLabelChanging(value);
                    this.ReportPropertyChanging("CombinationLabel");
                    this._CombinationLabel = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false, "CombinationLabel");
                    this.ReportPropertyChanged("CombinationLabel");
                    this.OnCombinationLabelChanged();
                }
            }
        }
        private string _CombinationLabel;
        partial void OnCombinationLabelChanging(string value);
        partial void OnCombinationLabelChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string LabelName
        {
            get
            {
                return this._LabelName;
            }
            set
            {
                if (this._LabelName != value)
                {
                    this.OnLabelNameChanging(value);
                    this.ReportPropertyChanging("LabelName");
                    this._LabelName = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false, "LabelName");
                    this.ReportPropertyChanged("LabelName");
                    this.OnLabelNameChanged();
                }
            }
        }
        private string _LabelName;
        partial void OnLabelNameChanging(string value);
        partial void OnLabelNameChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Guid DatablockId
        {
            get
            {
                return this._DatablockId;
            }
            set
            {
                if (this._DatablockId != value)
                {
                    this.OnDatablockIdChanging(value);
                    this.ReportPropertyChanging("DatablockId");
                    this._DatablockId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "DatablockId");
                    this.ReportPropertyChanged("DatablockId");
                    this.OnDatablockIdChanged();
                }
            }
        }
        private global::System.Guid _DatablockId;
        partial void OnDatablockIdChanging(global::System.Guid value);
        partial void OnDatablockIdChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public double Weight
        {
            get
            {
                return this._Weight;
            }
            set
            {
                this.OnWeightChanging(value);
                this.ReportPropertyChanging("Weight");
                this._Weight = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "Weight");
                this.ReportPropertyChanged("Weight");
                this.OnWeightChanged();
            }
        }
        private double _Weight;
        partial void OnWeightChanging(double value);
        partial void OnWeightChanged();
    }
    
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [global::System.Serializable()]
    [global::System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="SignumFENVEZADataModel", Name="LabelParameter")]
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    public partial class LabelParameter : global::System.Data.Objects.DataClasses.EntityObject
    {
        /// <summary>
        /// Create a new LabelParameter object.
        /// </summary>
        /// <param name="examId">Initial value of the ExamId property.</param>
        /// <param name="labelName">Initial value of the LabelName property.</param>
        /// <param name="seriesDescriptionId">Initial value of the SeriesDescriptionId property.</param>
        /// <param name="azimuth">Initial value of the Azimuth property.</param>
        /// <param name="longitude">Initial value of the Longitude property.</param>
        public static LabelParameter CreateLabelParameter(global::System.Guid examId, string labelName, global::System.Guid seriesDescriptionId, double azimuth, double longitude)
        {
            LabelParameter labelParameter = new LabelParameter();
            labelParameter.ExamId = examId;
            labelParameter.LabelName = labelName;
            labelParameter.SeriesDescriptionId = seriesDescriptionId;
            labelParameter.Azimuth = azimuth;
            labelParameter.Longitude = longitude;
            return labelParameter;
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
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
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string LabelName
        {
            get
            {
                return this._LabelName;
            }
            set
            {
                if (this._LabelName != value)
                {
                    this.OnLabelNameChanging(value);
                    this.ReportPropertyChanging("LabelName");
                    this._LabelName = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false, "LabelName");
                    this.ReportPropertyChanged("LabelName");
                    this.OnLabelNameChanged();
                }
            }
        }
        private string _LabelName;
        partial void OnLabelNameChanging(string value);
        partial void OnLabelNameChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Guid SeriesDescriptionId
        {
            get
            {
                return this._SeriesDescriptionId;
            }
            set
            {
                this.OnSeriesDescriptionIdChanging(value);
                this.ReportPropertyChanging("SeriesDescriptionId");
                this._SeriesDescriptionId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "SeriesDescriptionId");
                this.ReportPropertyChanged("SeriesDescriptionId");
                this.OnSeriesDescriptionIdChanged();
            }
        }
        private global::System.Guid _SeriesDescriptionId;
        partial void OnSeriesDescriptionIdChanging(global::System.Guid value);
        partial void OnSeriesDescriptionIdChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public double Azimuth
        {
            get
            {
                return this._Azimuth;
            }
            set
            {
                this.OnAzimuthChanging(value);
                this.ReportPropertyChanging("Azimuth");
                this._Azimuth = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "Azimuth");
                this.ReportPropertyChanged("Azimuth");
                this.OnAzimuthChanged();
            }
        }
        private double _Azimuth;
        partial void OnAzimuthChanging(double value);
        partial void OnAzimuthChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public double Longitude
        {
            get
            {
                return this._Longitude;
            }
            set
            {
                this.OnLongitudeChanging(value);
                this.ReportPropertyChanging("Longitude");
                this._Longitude = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "Longitude");
                this.ReportPropertyChanged("Longitude");
                this.OnLongitudeChanged();
            }
        }
        private double _Longitude;
        partial void OnLongitudeChanging(double value);
        partial void OnLongitudeChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Nullable<global::System.Guid> ContextId
        {
            get
            {
                return this._ContextId;
            }
            set
            {
                this.OnContextIdChanging(value);
                this.ReportPropertyChanging("ContextId");
                this._ContextId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "ContextId");
                this.ReportPropertyChanged("ContextId");
                this.OnContextIdChanged();
            }
        }
        private global::System.Nullable<global::System.Guid> _ContextId;
        partial void OnContextIdChanging(global::System.Nullable<global::System.Guid> value);
        partial void OnContextIdChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        [global::System.Xml.Serialization.SoapIgnoreAttribute()]
        [global::System.Data.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("SignumFENVEZADataModel", "FK_LabelParameter_Context", "Context")]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public Context Context
        {
            get
            {
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)(this)).RelationshipManager.GetRelatedReference<Context>("SignumFENVEZADataModel.FK_LabelParameter_Context", "Context").Value;
            }
            set
            {
                ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)(this)).RelationshipManager.GetRelatedReference<Context>("SignumFENVEZADataModel.FK_LabelParameter_Context", "Context").Value = value;
            }
        }
        /// <summary>
        /// Deprecated Method for setting the related EntityReference.  Instead use the Context property.
        /// </summary>
        [global::System.ComponentModel.Browsable(false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Data.Objects.DataClasses.EntityReference<Context> ContextReference
        {
            get
            {
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)(this)).RelationshipManager.GetRelatedReference<Context>("SignumFENVEZADataModel.FK_LabelParameter_Context", "Context");
            }
            set
            {
                if ((value != null))
                {
                    ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)(this)).RelationshipManager.InitializeRelatedReference<Context>("SignumFENVEZADataModel.FK_LabelParameter_Context", "Context", value);
                }
            }
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        [global::System.Xml.Serialization.SoapIgnoreAttribute()]
        [global::System.Data.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("SignumFENVEZADataModel", "FK_LabelParameter_Label", "Label")]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public Label Label
        {
            get
            {
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)(this)).RelationshipManager.GetRelatedReference<Label>("SignumFENVEZADataModel.FK_LabelParameter_Label", "Label").Value;
            }
            set
            {
                ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)(this)).RelationshipManager.GetRelatedReference<Label>("SignumFENVEZADataModel.FK_LabelParameter_Label", "Label").Value = value;
            }
        }
        /// <summary>
        /// Deprecated Method for setting the related EntityReference.  Instead use the Label property.
        /// </summary>
        [global::System.ComponentModel.Browsable(false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Data.Objects.DataClasses.EntityReference<Label> LabelReference
        {
            get
            {
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)(this)).RelationshipManager.GetRelatedReference<Label>("SignumFENVEZADataModel.FK_LabelParameter_Label", "Label");
            }
            set
            {
                if ((value != null))
                {
                    ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)(this)).RelationshipManager.InitializeRelatedReference<Label>("SignumFENVEZADataModel.FK_LabelParameter_Label", "Label", value);
                }
            }
        }
    }
    
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [global::System.Serializable()]
    [global::System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="SignumFENVEZADataModel", Name="MatrixDescription")]
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    public partial class MatrixDescription : global::System.Data.Objects.DataClasses.EntityObject
    {
        /// <summary>
        /// Create a new MatrixDescription object.
        /// </summary>
        /// <param name="datablockId">Initial value of the DatablockId property.</param>
        /// <param name="seriesDescriptionId">Initial value of the SeriesDescriptionId property.</param>
        /// <param name="numerator">Initial value of the Numerator property.</param>
        /// <param name="denominator">Initial value of the Denominator property.</param>
        /// <param name="rowCount">Initial value of the RowCount property.</param>
        public static MatrixDescription CreateMatrixDescription(global::System.Guid datablockId, global::System.Guid seriesDescriptionId, int numerator, int denominator, int rowCount)
        {
            MatrixDescription matrixDescription = new MatrixDescription();
            matrixDescription.DatablockId = datablockId;
            matrixDescription.SeriesDescriptionId = seriesDescriptionId;
            matrixDescription.Numerator = numerator;
            matrixDescription.Denominator = denominator;
            matrixDescription.RowCount = rowCount;
            return matrixDescription;
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Guid DatablockId
        {
            get
            {
                return this._DatablockId;
            }
            set
            {
                if (this._DatablockId != value)
                {
                    this.OnDatablockIdChanging(value);
                    this.ReportPropertyChanging("DatablockId");
                    this._DatablockId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "DatablockId");
                    this.ReportPropertyChanged("DatablockId");
                    this.OnDatablockIdChanged();
                }
            }
        }
        private global::System.Guid _DatablockId;
        partial void OnDatablockIdChanging(global::System.Guid value);
        partial void OnDatablockIdChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Guid SeriesDescriptionId
        {
            get
            {
                return this._SeriesDescriptionId;
            }
            set
            {
                if (this._SeriesDescriptionId != value)
                {
                    this.OnSeriesDescriptionIdChanging(value);
                    this.ReportPropertyChanging("SeriesDescriptionId");
                    this._SeriesDescriptionId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "SeriesDescriptionId");
                    this.ReportPropertyChanged("SeriesDescriptionId");
                    this.OnSeriesDescriptionIdChanged();
                }
            }
        }
        private global::System.Guid _SeriesDescriptionId;
        partial void OnSeriesDescriptionIdChanging(global::System.Guid value);
        partial void OnSeriesDescriptionIdChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public int Numerator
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
        private int _Numerator;
        partial void OnNumeratorChanging(int value);
        partial void OnNumeratorChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public int Denominator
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
        private int _Denominator;
        partial void OnDenominatorChanging(int value);
        partial void OnDenominatorChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public int RowCount
        {
            get
            {
                return this._RowCount;
            }
            set
            {
                this.OnRowCountChanging(value);
                this.ReportPropertyChanging("RowCount");
                this._RowCount = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "RowCount");
                this.ReportPropertyChanged("RowCount");
                this.OnRowCountChanged();
            }
        }
        private int _RowCount;
        partial void OnRowCountChanging(int value);
        partial void OnRowCountChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        [global::System.Xml.Serialization.SoapIgnoreAttribute()]
        [global::System.Data.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("SignumFENVEZADataModel", "FK_MatrixDescription_Datablock", "Datablock")]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public Datablock Datablock
        {
            get
            {
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)(this)).RelationshipManager.GetRelatedReference<Datablock>("SignumFENVEZADataModel.FK_MatrixDescription_Datablock", "Datablock").Value;
            }
            set
            {
                ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)(this)).RelationshipManager.GetRelatedReference<Datablock>("SignumFENVEZADataModel.FK_MatrixDescription_Datablock", "Datablock").Value = value;
            }
        }
        /// <summary>
        /// Deprecated Method for setting the related EntityReference.  Instead use the Datablock property.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.ComponentModel.Browsable(false)]
        public global::System.Data.Objects.DataClasses.EntityReference<Datablock> DatablockReference
        {
            get
            {
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)(this)).RelationshipManager.GetRelatedReference<Datablock>("SignumFENVEZADataModel.FK_MatrixDescription_Datablock", "Datablock");
            }
            set
            {
                if ((value != null))
                {
                    ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)(this)).RelationshipManager.InitializeRelatedReference<Datablock>("SignumFENVEZADataModel.FK_MatrixDescription_Datablock", "Datablock", value);
                }
            }
        }
    }
    
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [global::System.Serializable()]
    [global::System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="SignumFENVEZADataModel", Name="MeasureBox")]
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    public partial class MeasureBox : global::System.Data.Objects.DataClasses.EntityObject
    {
        /// <summary>
        /// Create a new MeasureBox object.
        /// </summary>
        /// <param name="contextId">Initial value of the ContextId property.</param>
        /// <param name="microOffset">Initial value of the MicroOffset property.</param>
        /// <param name="microHeight">Initial value of the MicroHeight property.</param>
        public static MeasureBox CreateMeasureBox(global::System.Guid contextId, double microOffset, double microHeight)
        {
            MeasureBox measureBox = new MeasureBox();
            measureBox.ContextId = contextId;
            measureBox.MicroOffset = microOffset;
            measureBox.MicroHeight = microHeight;
            return measureBox;
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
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
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public double MicroOffset
        {
            get
            {
                return this._MicroOffset;
            }
            set
            {
                this.OnMicroOffsetChanging(value);
                this.ReportPropertyChanging("MicroOffset");
                this._MicroOffset = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "MicroOffset");
                this.ReportPropertyChanged("MicroOffset");
                this.OnMicroOffsetChanged();
            }
        }
        private double _MicroOffset;
        partial void OnMicroOffsetChanging(double value);
        partial void OnMicroOffsetChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public double MicroHeight
        {
            get
            {
                return this._MicroHeight;
            }
            set
            {
                this.OnMicroHeightChanging(value);
                this.ReportPropertyChanging("MicroHeight");
                this._MicroHeight = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "MicroHeight");
                this.ReportPropertyChanged("MicroHeight");
                this.OnMicroHeightChanged();
            }
        }
        private double _MicroHeight;
        partial void OnMicroHeightChanging(double value);
        partial void OnMicroHeightChanged();
    }
    
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [global::System.Serializable()]
    [global::System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="SignumFENVEZADataModel", Name="Overview")]
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    public partial class Overview : global::System.Data.Objects.DataClasses.EntityObject
    {
        /// <summary>
        /// Create a new Overview object.
        /// </summary>
        /// <param name="overviewId">Initial value of the OverviewId property.</param>
        /// <param name="overviewSetupId">Initial value of the OverviewSetupId property.</param>
        /// <param name="transformationId">Initial value of the TransformationId property.</param>
        /// <param name="montageId">Initial value of the MontageId property.</param>
        /// <param name="viewPortion">Initial value of the ViewPortion property.</param>
        public static Overview CreateOverview(global::System.Guid overviewId, global::System.Guid overviewSetupId, global::System.Guid transformationId, global::System.Guid montageId, double viewPortion)
        {
            Overview overview = new Overview();
            overview.OverviewId = overviewId;
            overview.OverviewSetupId = overviewSetupId;
            overview.TransformationId = transformationId;
            overview.MontageId = montageId;
            overview.ViewPortion = viewPortion;
            return overview;
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Guid OverviewId
        {
            get
            {
                return this._OverviewId;
            }
            set
            {
                if (this._OverviewId != value)
                {
                    this.OnOverviewIdChanging(value);
                    this.ReportPropertyChanging("OverviewId");
                    this._OverviewId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "OverviewId");
                    this.ReportPropertyChanged("OverviewId");
                    this.OnOverviewIdChanged();
                }
            }
        }
        private global::System.Guid _OverviewId;
        partial void OnOverviewIdChanging(global::System.Guid value);
        partial void OnOverviewIdChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Guid OverviewSetupId
        {
            get
            {
                return this._OverviewSetupId;
            }
            set
            {
                this.OnOverviewSetupIdChanging(value);
                this.ReportPropertyChanging("OverviewSetupId");
                this._OverviewSetupId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "OverviewSetupId");
                this.ReportPropertyChanged("OverviewSetupId");
                this.OnOverviewSetupIdChanged();
            }
        }
        private global::System.Guid _OverviewSetupId;
        partial void OnOverviewSetupIdChanging(global::System.Guid value);
        partial void OnOverviewSetupIdChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Guid TransformationId
        {
            get
            {
                return this._TransformationId;
            }
            set
            {
                this.OnTransformationIdChanging(value);
                this.ReportPropertyChanging("TransformationId");
                this._TransformationId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "TransformationId");
                this.ReportPropertyChanged("TransformationId");
                this.OnTransformationIdChanged();
            }
        }
        private global::System.Guid _TransformationId;
        partial void OnTransformationIdChanging(global::System.Guid value);
        partial void OnTransformationIdChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Guid MontageId
        {
            get
            {
                return this._MontageId;
            }
            set
            {
                this.OnMontageIdChanging(value);
                this.ReportPropertyChanging("MontageId");
                this._MontageId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "MontageId");
                this.ReportPropertyChanged("MontageId");
                this.OnMontageIdChanged();
            }
        }
        private global::System.Guid _MontageId;
        partial void OnMontageIdChanging(global::System.Guid value);
        partial void OnMontageIdChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public double ViewPortion
        {
            get
            {
                return this._ViewPortion;
            }
            set
            {
                this.OnViewPortionChanging(value);
                this.ReportPropertyChanging("ViewPortion");
                this._ViewPortion = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "ViewPortion");
                this.ReportPropertyChanged("ViewPortion");
                this.OnViewPortionChanged();
            }
        }
        private double _ViewPortion;
        partial void OnViewPortionChanging(double value);
        partial void OnViewPortionChanged();
    }
    
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [global::System.Serializable()]
    [global::System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="SignumFENVEZADataModel", Name="OverviewParameter")]
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    public partial class OverviewParameter : global::System.Data.Objects.DataClasses.EntityObject
    {
        /// <summary>
        /// Create a new OverviewParameter object.
        /// </summary>
        /// <param name="overviewId">Initial value of the OverviewId property.</param>
        /// <param name="parameterName">Initial value of the ParameterName property.</param>
        /// <param name="value">Initial value of the Value property.</param>
        public static OverviewParameter CreateOverviewParameter(global::System.Guid overviewId, string parameterName, double value)
        {
            OverviewParameter overviewParameter = new OverviewParameter();
            overviewParameter.OverviewId = overviewId;
            overviewParameter.ParameterName = parameterName;
            overviewParameter.Value = value;
            return overviewParameter;
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Guid OverviewId
        {
            get
            {
                return this._OverviewId;
            }
            set
            {
                if (this._OverviewId != value)
                {
                    this.OnOverviewIdChanging(value);
                    this.ReportPropertyChanging("OverviewId");
                    this._OverviewId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "OverviewId");
                    this.ReportPropertyChanged("OverviewId");
                    this.OnOverviewIdChanged();
                }
            }
        }
        private global::System.Guid _OverviewId;
        partial void OnOverviewIdChanging(global::System.Guid value);
        partial void OnOverviewIdChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string ParameterName
        {
            get
            {
                return this._ParameterName;
            }
            set
            {
                if (this._ParameterName != value)
                {
                    this.OnParameterNameChanging(value);
                    this.ReportPropertyChanging("ParameterName");
                    this._ParameterName = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false, "ParameterName");
                    this.ReportPropertyChanged("ParameterName");
                    this.OnParameterNameChanged();
                }
            }
        }
        private string _ParameterName;
        partial void OnParameterNameChanging(string value);
        partial void OnParameterNameChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public double Value
        {
            get
            {
                return this._Value;
            }
            set
            {
                this.OnValueChanging(value);
                this.ReportPropertyChanging("Value");
                this._Value = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "Value");
                this.ReportPropertyChanged("Value");
                this.OnValueChanged();
            }
        }
        private double _Value;
        partial void OnValueChanging(double value);
        partial void OnValueChanged();
    }
}
