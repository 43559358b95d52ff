namespace Customers.Data
{
    #region Entities
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [global::System.Serializable()]
    [global::System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="FENVEZACustomersModel", Name="AcceptanceTest")]
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    public partial class AcceptanceTest : global::System.Data.Objects.DataClasses.EntityObject
    {

        #region Factory Method

        /// <summary>
        /// Create a new AcceptanceTest object.
        /// </summary>
        /// <param name="acceptanceTestId">Initial value of the AcceptanceTestId property.</param>
        /// <param name="name">Initial value of the Name property.</param>
        public static AcceptanceTest CreateAcceptanceTest(global::System.Guid acceptanceTestId, string name)
        {
            AcceptanceTest acceptanceTest = new AcceptanceTest();
            acceptanceTest.AcceptanceTestId = acceptanceTestId;
            acceptanceTest.Name = name;
            return acceptanceTest;
        }

        #endregion
        #region Primitive Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Guid AcceptanceTestId
        {
            get
            {
                return _AcceptanceTestId;
            }
            set
            {
                if (_AcceptanceTestId != value)
                {
                    OnAcceptanceTestIdChanging(value);
                    ReportPropertyChanging("AcceptanceTestId");
                    _AcceptanceTestId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("AcceptanceTestId");
                    OnAcceptanceTestIdChanged();
                }
            }
        }
        private global::System.Guid _AcceptanceTestId;
        partial void OnAcceptanceTestIdChanging(global::System.Guid value);
        partial void OnAcceptanceTestIdChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string Name
        {
            get
            {
                return _Name;
            }
            set
            {
                OnNameChanging(value);
                ReportPropertyChanging("Name");
                _Name = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false);
                ReportPropertyChanged("Name");
                OnNameChanged();
            }
        }
        private string _Name;
        partial void OnNameChanging(string value);
        partial void OnNameChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string Description
        {
            get
            {
                return _Description;
            }
            set
            {
                OnDescriptionChanging(value);
                ReportPropertyChanging("Description");
                _Description = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("Description");
                OnDescriptionChanged();
            }
        }
        private string _Description;
        partial void OnDescriptionChanging(string value);
        partial void OnDescriptionChanged();

        #endregion
        #region Navigation Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        [global::System.Xml.Serialization.SoapIgnoreAttribute()]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("FENVEZACustomersModel", "FK_AcceptanceTestItem_AcceptanceTest", "AcceptanceTestItem")]
        public global::System.Data.Objects.DataClasses.EntityCollection<AcceptanceTestItem> AcceptanceTestItems
        {
            get
            {
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<AcceptanceTestItem>("FENVEZACustomersModel.FK_AcceptanceTestItem_AcceptanceTest", "AcceptanceTestItem");
            }
            set
            {
                if ((value != null))
                {
                    ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<AcceptanceTestItem>("FENVEZACustomersModel.FK_AcceptanceTestItem_AcceptanceTest", "AcceptanceTestItem", value);
                }
            }
        }
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        [global::System.Xml.Serialization.SoapIgnoreAttribute()]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("FENVEZACustomersModel", "FK_AcceptanceTestRun_AcceptanceTest", "AcceptanceTestRun")]
        public global::System.Data.Objects.DataClasses.EntityCollection<AcceptanceTestRun> AcceptanceTestRuns
        {
            get
            {
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<AcceptanceTestRun>("FENVEZACustomersModel.FK_AcceptanceTestRun_AcceptanceTest", "AcceptanceTestRun");
            }
            set
            {
                if ((value != null))
                {
                    ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<AcceptanceTestRun>("FENVEZACustomersModel.FK_AcceptanceTestRun_AcceptanceTest", "AcceptanceTestRun", value);
                }
            }
        }

        #endregion
    }
    
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [global::System.Serializable()]
    [global::System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="FENVEZACustomersModel", Name="AcceptanceTestItem")]
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    public partial class AcceptanceTestItem : global::System.Data.Objects.DataClasses.EntityObject
    {

        #region Factory Method

        /// <summary>
        /// Create a new AcceptanceTestItem object.
        /// </summary>
        /// <param name="acceptanceTestItemId">Initial value of the AcceptanceTestItemId property.</param>
        /// <param name="acceptanceTestId">Initial value of the AcceptanceTestId property.</param>
        /// <param name="text">Initial value of the Text property.</param>
        /// <param name="index">Initial value of the Index property.</param>
        public static AcceptanceTestItem CreateAcceptanceTestItem(global::System.Guid acceptanceTestItemId, global::System.Guid acceptanceTestId, string text, int index)
        {
            AcceptanceTestItem acceptanceTestItem = new AcceptanceTestItem();
            acceptanceTestItem.AcceptanceTestItemId = acceptanceTestItemId;
            acceptanceTestItem.AcceptanceTestId = acceptanceTestId;
            acceptanceTestItem.Text = text;
            acceptanceTestItem.Index = index;
            return acceptanceTestItem;
        }

        #endregion
        #region Primitive Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Guid AcceptanceTestItemId
        {
            get
            {
                return _AcceptanceTestItemId;
            }
            set
            {
                if (_AcceptanceTestItemId != value)
                {
                    OnAcceptanceTestItemIdChanging(value);
                    ReportPropertyChanging("AcceptanceTestItemId");
                    _AcceptanceTestItemId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("AcceptanceTestItemId");
                    OnAcceptanceTestItemIdChanged();
                }
            }
        }
        private global::System.Guid _AcceptanceTestItemId;
        partial void OnAcceptanceTestItemIdChanging(global::System.Guid value);
        partial void OnAcceptanceTestItemIdChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Guid AcceptanceTestId
        {
            get
            {
                return _AcceptanceTestId;
            }
            set
            {
                OnAcceptanceTestIdChanging(value);
                ReportPropertyChanging("AcceptanceTestId");
                _AcceptanceTestId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                ReportPropertyChanged("AcceptanceTestId");
                OnAcceptanceTestIdChanged();
            }
        }
        private global::System.Guid _AcceptanceTestId;
        partial void OnAcceptanceTestIdChanging(global::System.Guid value);
        partial void OnAcceptanceTestIdChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string Text
        {
            get
            {
                return _Text;
            }
            set
            {
                OnTextChanging(value);
                ReportPropertyChanging("Text");
                _Text = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false);
                ReportPropertyChanged("Text");
                OnTextChanged();
            }
        }
        private string _Text;
        partial void OnTextChanging(string value);
        partial void OnTextChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public int Index
        {
            get
            {
                return _Index;
            }
            set
            {
                OnIndexChanging(value);
                ReportPropertyChanging("Index");
                _Index = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                ReportPropertyChanged("Index");
                OnIndexChanged();
            }
        }
        private int _Index;
        partial void OnIndexChanging(int value);
        partial void OnIndexChanged();

        #endregion
        #region Navigation Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        [global::System.Xml.Serialization.SoapIgnoreAttribute()]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("FENVEZACustomersModel", "FK_AcceptanceTestItem_AcceptanceTest", "AcceptanceTest")]
        public AcceptanceTest AcceptanceTest
        {
            get
            {
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<AcceptanceTest>("FENVEZACustomersModel.FK_AcceptanceTestItem_AcceptanceTest", "AcceptanceTest").Value;
            }
            set
            {
                ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<AcceptanceTest>("FENVEZACustomersModel.FK_AcceptanceTestItem_AcceptanceTest", "AcceptanceTest").Value = value;
            }
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.ComponentModel.BrowsableAttribute(false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Data.Objects.DataClasses.EntityReference<AcceptanceTest> AcceptanceTestReference
        {
            get
            {
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<AcceptanceTest>("FENVEZACustomersModel.FK_AcceptanceTestItem_AcceptanceTest", "AcceptanceTest");
            }
            set
            {
                if ((value != null))
                {
                    ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<AcceptanceTest>("FENVEZACustomersModel.FK_AcceptanceTestItem_AcceptanceTest", "AcceptanceTest", value);
                }
            }
        }
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        [global::System.Xml.Serialization.SoapIgnoreAttribute()]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("FENVEZACustomersModel", "FK_AcceptanceTestItemResult_AcceptanceTestItem", "AcceptanceTestItemResult")]
        public global::System.Data.Objects.DataClasses.EntityCollection<AcceptanceTestItemResult> AcceptanceTestItemResults
        {
            get
            {
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<AcceptanceTestItemResult>("FENVEZACustomersModel.FK_AcceptanceTestItemResult_AcceptanceTestItem", "AcceptanceTestItemResult");
            }
            set
            {
                if ((value != null))
                {
                    ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<AcceptanceTestItemResult>("FENVEZACustomersModel.FK_AcceptanceTestItemResult_AcceptanceTestItem", "AcceptanceTestItemResult", value);
                }
            }
        }

        #endregion
    }
    
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [global::System.Serializable()]
    [global::System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="FENVEZACustomersModel", Name="AcceptanceTestItemResult")]
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    public partial class AcceptanceTestItemResult : global::System.Data.Objects.DataClasses.EntityObject
    {

        #region Factory Method

        /// <summary>
        /// Create a new AcceptanceTestItemResult object.
        /// </summary>
        /// <param name="acceptanceTestItemResultId">Initial value of the AcceptanceTestItemResultId property.</param>
        /// <param name="acceptanceTestItemId">Initial value of the AcceptanceTestItemId property.</param>
        /// <param name="acceptanceTestRunId">Initial value of the AcceptanceTestRunId property.</param>
        public static AcceptanceTestItemResult CreateAcceptanceTestItemResult(global::System.Guid acceptanceTestItemResultId, global::System.Guid acceptanceTestItemId, global::System.Guid acceptanceTestRunId)
        {
            AcceptanceTestItemResult acceptanceTestItemResult = new AcceptanceTestItemResult();
            acceptanceTestItemResult.AcceptanceTestItemResultId = acceptanceTestItemResultId;
            acceptanceTestItemResult.AcceptanceTestItemId = acceptanceTestItemId;
            acceptanceTestItemResult.AcceptanceTestRunId = acceptanceTestRunId;
            return acceptanceTestItemResult;
        }

        #endregion
        #region Primitive Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Guid AcceptanceTestItemResultId
        {
            get
            {
                return _AcceptanceTestItemResultId;
            }
            set
            {
                if (_AcceptanceTestItemResultId != value)
                {
                    OnAcceptanceTestItemResultIdChanging(value);
                    ReportPropertyChanging("AcceptanceTestItemResultId");
                    _AcceptanceTestItemResultId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("AcceptanceTestItemResultId");
                    OnAcceptanceTestItemResultIdChanged();
                }
            }
        }
        private global::System.Guid _AcceptanceTestItemResultId;
        partial void OnAcceptanceTestItemResultIdChanging(global::System.Guid value);
        partial void OnAcceptanceTestItemResultIdChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Guid AcceptanceTestItemId
        {
            get
            {
                return _AcceptanceTestItemId;
            }
            set
            {
                OnAcceptanceTestItemIdChanging(value);
                ReportPropertyChanging("AcceptanceTestItemId");
                _AcceptanceTestItemId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                ReportPropertyChanged("AcceptanceTestItemId");
                OnAcceptanceTestItemIdChanged();
            }
        }
        private global::System.Guid _AcceptanceTestItemId;
        partial void OnAcceptanceTestItemIdChanging(global::System.Guid value);
        partial void OnAcceptanceTestItemIdChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Guid AcceptanceTestRunId
        {
            get
            {
                return _AcceptanceTestRunId;
            }
            set
            {
                OnAcceptanceTestRunIdChanging(value);
                ReportPropertyChanging("AcceptanceTestRunId");
                _AcceptanceTestRunId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                ReportPropertyChanged("AcceptanceTestRunId");
                OnAcceptanceTestRunIdChanged();
            }
        }
        private global::System.Guid _AcceptanceTestRunId;
        partial void OnAcceptanceTestRunIdChanging(global::System.Guid value);
        partial void OnAcceptanceTestRunIdChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Nullable<bool> Passed
        {
            get
            {
                return _Passed;
            }
            set
            {
                OnPassedChanging(value);
                ReportPropertyChanging("Passed");
                _Passed = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                ReportPropertyChanged("Passed");
                OnPassedChanged();
            }
        }
        private global::System.Nullable<bool> _Passed;
        partial void OnPassedChanging(global::System.Nullable<bool> value);
        partial void OnPassedChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Nullable<double> NumericalResult
        {
            get
            {
                return _NumericalResult;
            }
            set
            {
                OnNumericalResultChanging(value);
                ReportPropertyChanging("NumericalResult");
                _NumericalResult = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                ReportPropertyChanged("NumericalResult");
                OnNumericalResultChanged();
            }
        }
        private global::System.Nullable<double> _NumericalResult;
        partial void OnNumericalResultChanging(global::System.Nullable<double> value);
        partial void OnNumericalResultChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string TextResult
        {
            get
            {
                return _TextResult;
            }
            set
            {
                OnTextResultChanging(value);
                ReportPropertyChanging("TextResult");
                _TextResult = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("TextResult");
                OnTextResultChanged();
            }
        }
        private string _TextResult;
        partial void OnTextResultChanging(string value);
        partial void OnTextResultChanged();

        #endregion
        #region Navigation Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        [global::System.Xml.Serialization.SoapIgnoreAttribute()]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("FENVEZACustomersModel", "FK_AcceptanceTestItemResult_AcceptanceTestItem", "AcceptanceTestItem")]
        public AcceptanceTestItem AcceptanceTestItem
        {
            get
            {
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<AcceptanceTestItem>("FENVEZACustomersModel.FK_AcceptanceTestItemResult_AcceptanceTestItem", "AcceptanceTestItem").Value;
            }
            set
            {
                ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<AcceptanceTestItem>("FENVEZACustomersModel.FK_AcceptanceTestItemResult_AcceptanceTestItem", "AcceptanceTestItem").Value = value;
            }
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.ComponentModel.BrowsableAttribute(false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Data.Objects.DataClasses.EntityReference<AcceptanceTestItem> AcceptanceTestItemReference
        {
            get
            {
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<AcceptanceTestItem>("FENVEZACustomersModel.FK_AcceptanceTestItemResult_AcceptanceTestItem", "AcceptanceTestItem");
            }
            set
            {
                if ((value != null))
                {
                    ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<AcceptanceTestItem>("FENVEZACustomersModel.FK_AcceptanceTestItemResult_AcceptanceTestItem", "AcceptanceTestItem", value);
                }
            }
        }
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        [global::System.Xml.Serialization.SoapIgnoreAttribute()]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("FENVEZACustomersModel", "FK_AcceptanceTestItemResult_AcceptanceTestRun", "AcceptanceTestRun")]
        public AcceptanceTestRun AcceptanceTestRun
        {
            get
            {
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<AcceptanceTestRun>("FENVEZACustomersModel.FK_AcceptanceTestItemResult_AcceptanceTestRun", "AcceptanceTestRun").Value;
            }
            set
            {
                ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<AcceptanceTestRun>("FENVEZACustomersModel.FK_AcceptanceTestItemResult_AcceptanceTestRun", "AcceptanceTestRun").Value = value;
            }
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.ComponentModel.BrowsableAttribute(false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Data.Objects.DataClasses.EntityReference<AcceptanceTestRun> AcceptanceTestRunReference
        {
            get
            {
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<AcceptanceTestRun>("FENVEZACustomersModel.FK_AcceptanceTestItemResult_AcceptanceTestRun", "AcceptanceTestRun");
            }
            set
            {
                if ((value != null))
                {
                    ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<AcceptanceTestRun>("FENVEZACustomersModel.FK_AcceptanceTestItemResult_AcceptanceTestRun", "AcceptanceTestRun", value);
                }
            }
        }

        #endregion
    }
    
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [global::System.Serializable()]
    [global::System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="FENVEZACustomersModel", Name="AcceptanceTestRun")]
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    public partial class AcceptanceTestRun : global::System.Data.Objects.DataClasses.EntityObject
    {

        #region Factory Method

        /// <summary>
        /// Create a new AcceptanceTestRun object.
        /// </summary>
        /// <param name="acceptanceTestRunId">Initial value of the AcceptanceTestRunId property.</param>
        /// <param name="acceptanceTestId">Initial value of the AcceptanceTestId property.</param>
        /// <param name="systemId">Initial value of the SystemId property.</param>
        /// <param name="dateStarted">Initial value of the DateStarted property.</param>
        public static AcceptanceTestRun CreateAcceptanceTestRun(global::System.Guid acceptanceTestRunId, global::System.Guid acceptanceTestId, global::System.Guid systemId, global::System.DateTime dateStarted)
        {
            AcceptanceTestRun acceptanceTestRun = new AcceptanceTestRun();
            acceptanceTestRun.AcceptanceTestRunId = acceptanceTestRunId;
            acceptanceTestRun.AcceptanceTestId = acceptanceTestId;
            acceptanceTestRun.SystemId = systemId;
            acceptanceTestRun.DateStarted = dateStarted;
            return acceptanceTestRun;
        }

        #endregion
        #region Primitive Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Guid AcceptanceTestRunId
        {
            get
            {
                return _AcceptanceTestRunId;
            }
            set
            {
                if (_AcceptanceTestRunId != value)
                {
                    OnAcceptanceTestRunIdChanging(value);
                    ReportPropertyChanging("AcceptanceTestRunId");
                    _AcceptanceTestRunId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("AcceptanceTestRunId");
                    OnAcceptanceTestRunIdChanged();
                }
            }
        }
        private global::System.Guid _AcceptanceTestRunId;
        partial void OnAcceptanceTestRunIdChanging(global::System.Guid value);
        partial void OnAcceptanceTestRunIdChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Guid AcceptanceTestId
        {
            get
            {
                return _AcceptanceTestId;
            }
            set
            {
                OnAcceptanceTestIdChanging(value);
                ReportPropertyChanging("AcceptanceTestId");
                _AcceptanceTestId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                ReportPropertyChanged("AcceptanceTestId");
                OnAcceptanceTestIdChanged();
            }
        }
        private global::System.Guid _AcceptanceTestId;
        partial void OnAcceptanceTestIdChanging(global::System.Guid value);
        partial void OnAcceptanceTestIdChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Guid SystemId
        {
            get
            {
                return _SystemId;
            }
            set
            {
                OnSystemIdChanging(value);
                ReportPropertyChanging("SystemId");
                _SystemId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                ReportPropertyChanged("SystemId");
                OnSystemIdChanged();
            }
        }
        private global::System.Guid _SystemId;
        partial void OnSystemIdChanging(global::System.Guid value);
        partial void OnSystemIdChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.DateTime DateStarted
        {
            get
            {
                return _DateStarted;
            }
            set
            {
                OnDateStartedChanging(value);
                ReportPropertyChanging("DateStarted");
                _DateStarted = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                ReportPropertyChanged("DateStarted");
                OnDateStartedChanged();
            }
        }
        private global::System.DateTime _DateStarted;
        partial void OnDateStartedChanging(global::System.DateTime value);
        partial void OnDateStartedChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Nullable<global::System.DateTime> DateCompleted
        {
            get
            {
                return _DateCompleted;
            }
            set
            {
                OnDateCompletedChanging(value);
                ReportPropertyChanging("DateCompleted");
                _DateCompleted = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                ReportPropertyChanged("DateCompleted");
                OnDateCompletedChanged();
            }
        }
        private global::System.Nullable<global::System.DateTime> _DateCompleted;
        partial void OnDateCompletedChanging(global::System.Nullable<global::System.DateTime> value);
        partial void OnDateCompletedChanged();

        #endregion
        #region Navigation Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        [global::System.Xml.Serialization.SoapIgnoreAttribute()]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("FENVEZACustomersModel", "FK_AcceptanceTestRun_AcceptanceTest", "AcceptanceTest")]
        public AcceptanceTest AcceptanceTest
        {
            get
            {
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<AcceptanceTest>("FENVEZACustomersModel.FK_AcceptanceTestRun_AcceptanceTest", "AcceptanceTest").Value;
            }
            set
            {
                ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<AcceptanceTest>("FENVEZACustomersModel.FK_AcceptanceTestRun_AcceptanceTest", "AcceptanceTest").Value = value;
            }
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.ComponentModel.BrowsableAttribute(false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Data.Objects.DataClasses.EntityReference<AcceptanceTest> AcceptanceTestReference
        {
            get
            {
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<AcceptanceTest>("FENVEZACustomersModel.FK_AcceptanceTestRun_AcceptanceTest", "AcceptanceTest");
            }
            set
            {
                if ((value != null))
                {
                    ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<AcceptanceTest>("FENVEZACustomersModel.FK_AcceptanceTestRun_AcceptanceTest", "AcceptanceTest", value);
                }
            }
        }
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        [global::System.Xml.Serialization.SoapIgnoreAttribute()]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("FENVEZACustomersModel", "FK_AcceptanceTestRun_System", "System")]
        public System System
        {
            get
            {
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<System>("FENVEZACustomersModel.FK_AcceptanceTestRun_System", "System").Value;
            }
            set
            {
                ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<System>("FENVEZACustomersModel.FK_AcceptanceTestRun_System", "System").Value = value;
            }
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.ComponentModel.BrowsableAttribute(false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Data.Objects.DataClasses.EntityReference<System> SystemReference
        {
            get
            {
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<System>("FENVEZACustomersModel.FK_AcceptanceTestRun_System", "System");
            }
            set
            {
                if ((value != null))
                {
                    ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<System>("FENVEZACustomersModel.FK_AcceptanceTestRun_System", "System", value);
                }
            }
        }
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        [global::System.Xml.Serialization.SoapIgnoreAttribute()]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("FENVEZACustomersModel", "FK_AcceptanceTestItemResult_AcceptanceTestRun", "AcceptanceTestItemResult")]
        public global::System.Data.Objects.DataClasses.EntityCollection<AcceptanceTestItemResult> AcceptanceTestItemResults
        {
            get
            {
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<AcceptanceTestItemResult>("FENVEZACustomersModel.FK_AcceptanceTestItemResult_AcceptanceTestRun", "AcceptanceTestItemResult");
            }
            set
            {
                if ((value != null))
                {
                    ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<AcceptanceTestItemResult>("FENVEZACustomersModel.FK_AcceptanceTestItemResult_AcceptanceTestRun", "AcceptanceTestItemResult", value);
                }
            }
        }

        #endregion
    }
    
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [global::System.Serializable()]
    [global::System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="FENVEZACustomersModel", Name="CloudArchiveItem")]
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    public partial class CloudArchiveItem : global::System.Data.Objects.DataClasses.EntityObject
    {

        #region Factory Method

        /// <summary>
        /// Create a new CloudArchiveItem object.
        /// </summary>
        /// <param name="cloudArchiveItemId">Initial value of the CloudArchiveItemId property.</param>
        /// <param name="systemId">Initial value of the SystemId property.</param>
        public static CloudArchiveItem CreateCloudArchiveItem(global::System.Guid cloudArchiveItemId, global::System.Guid systemId)
        {
            CloudArchiveItem cloudArchiveItem = new CloudArchiveItem();
            cloudArchiveItem.CloudArchiveItemId = cloudArchiveItemId;
            cloudArchiveItem.SystemId = systemId;
            return cloudArchiveItem;
        }

        #endregion
        #region Primitive Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Guid CloudArchiveItemId
        {
            get
            {
                return _CloudArchiveItemId;
            }
            set
            {
                if (_CloudArchiveItemId != value)
                {
                    OnCloudArchiveItemIdChanging(value);
                    ReportPropertyChanging("CloudArchiveItemId");
                    _CloudArchiveItemId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("CloudArchiveItemId");
                    OnCloudArchiveItemIdChanged();
                }
            }
        }
        private global::System.Guid _CloudArchiveItemId;
        partial void OnCloudArchiveItemIdChanging(global::System.Guid value);
        partial void OnCloudArchiveItemIdChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Guid SystemId
        {
            get
            {
                return _SystemId;
            }
            set
            {
                OnSystemIdChanging(value);
                ReportPropertyChanging("SystemId");
                _SystemId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                ReportPropertyChanged("SystemId");
                OnSystemIdChanged();
            }
        }
        private global::System.Guid _SystemId;
        partial void OnSystemIdChanging(global::System.Guid value);
        partial void OnSystemIdChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string ArchiveId
        {
            get
            {
                return _ArchiveId;
            }
            set
            {
                OnArchiveIdChanging(value);
                ReportPropertyChanging("ArchiveId");
                _ArchiveId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("ArchiveId");
                OnArchiveIdChanged();
            }
        }
        private string _ArchiveId;
        partial void OnArchiveIdChanging(string value);
        partial void OnArchiveIdChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string ArchiveDescription
        {
            get
            {
                return _ArchiveDescription;
            }
            set
            {
                OnArchiveDescriptionChanging(value);
                ReportPropertyChanging("ArchiveDescription");
                _ArchiveDescription = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("ArchiveDescription");
                OnArchiveDescriptionChanged();
            }
        }
        private string _ArchiveDescription;
        partial void OnArchiveDescriptionChanging(string value);
        partial void OnArchiveDescriptionChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Nullable<long> Bytes
        {
            get
            {
                return _Bytes;
            }
            set
            {
                OnBytesChanging(value);
                ReportPropertyChanging("Bytes");
                _Bytes = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                ReportPropertyChanged("Bytes");
                OnBytesChanged();
            }
        }
        private global::System.Nullable<long> _Bytes;
        partial void OnBytesChanging(global::System.Nullable<long> value);
        partial void OnBytesChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Nullable<global::System.DateTime> CreationDate
        {
            get
            {
                return _CreationDate;
            }
            set
            {
                OnCreationDateChanging(value);
                ReportPropertyChanging("CreationDate");
                _CreationDate = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                ReportPropertyChanged("CreationDate");
                OnCreationDateChanged();
            }
        }
        private global::System.Nullable<global::System.DateTime> _CreationDate;
        partial void OnCreationDateChanging(global::System.Nullable<global::System.DateTime> value);
        partial void OnCreationDateChanged();

        #endregion
    }

    #endregion
}
