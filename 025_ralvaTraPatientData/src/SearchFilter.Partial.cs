/*
 * Defines SearchFilter as an Entity Framework entity that holds one saved set of filter values: a
 * Guid key, a required user id, and optional values for application, exam type, bed, free text,
 * three yes/no flags, workflow state, a time window and a sort column with direction. Every setter
 * runs the same sequence: a partial Changing hook, ReportPropertyChanging, a check through
 * StructuralObject.SetValidValue, ReportPropertyChanged, then a partial Changed hook. This lets
 * the change tracker and any PropertyChanged listeners see each assignment. Only the key setter
 * skips work when the new value equals the current one. CreateSearchFilter fills the two
 * non-nullable Guids and leaves every filter null.
 */
using System;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;

namespace ralvaTra.Patient.Data
{
    [EdmEntityType(NamespaceName = "ralvaTra.Patient.Data.PatManModel", Name = "SearchFilter")]
    [global::System.Serializable]
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference = true)]
    public partial class SearchFilter : EntityObject
    {
        #region Factory Method
    
        /// <summary>
        /// Create a new SearchFilter object.
        /// </summary>
        /// <param name="searchFilterId">Initial value of the SearchFilterId property.</param>
        /// <param name="userId">Initial value of the UserId property.</param>
        public static SearchFilter CreateSearchFilter(global::System.Guid searchFilterId, global::System.Guid userId)
        {
            // The object initializer goes through the public setters, so each hook and change
            // report runs here too; a freshly constructed instance belongs to no ObjectContext, so
            // these calls only reach the hooks and event listeners. The filter properties keep
            // their default null until assigned.
            return new SearchFilter
                {
                    SearchFilterId = searchFilterId, 
                    UserId = userId, 
                };
        }

        #endregion

        #region Primitive Properties
    
        /// <summary>
        /// Entity key: EntityKeyProperty=true makes this the identity used by the state manager,
        /// and as a non-nullable Guid it can never hold null in memory.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty=true, IsNullable=false)]
        [DataMember()]
        public global::System.Guid SearchFilterId
        {
            get
            {
                return _SearchFilterId;
            }
            set
            {
                // Equality guard: reassigning the current key raises no hooks and no
                // notifications, so the change tracker is not told the key is changing when it is
                // not.
                if (_SearchFilterId != value)
                {
                    OnSearchFilterIdChanging(value);
                    // ReportPropertyChanging must come before the field write and
                    // ReportPropertyChanged after it, so the tracker can capture the original
                    // value first; swapping them would record the new value as the original.
                    ReportPropertyChanging("SearchFilterId");
                    // For a value type SetValidValue hands the value back unchanged; the property
                    // name is used only in error reporting.
                    _SearchFilterId = StructuralObject.SetValidValue(value, "SearchFilterId");
                    ReportPropertyChanged("SearchFilterId");
                    OnSearchFilterIdChanged();
                }
            }
        }
        private global::System.Guid _SearchFilterId;
        /// <summary>
        /// Partial hooks declared without a body here; another part of the class may implement them
        /// to validate or react to a key change, and calls to an unimplemented partial method do
        /// nothing.
        /// </summary>
        partial void OnSearchFilterIdChanging(global::System.Guid value);
        partial void OnSearchFilterIdChanged();
    
        /// <summary>
        /// Unlike the key, UserId has no equality guard, so assigning the value it already holds
        /// still runs both hooks and both change reports and can mark a tracked entity as modified.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public global::System.Guid UserId
        {
            get
            {
                return _UserId;
            }
            set
            {
                OnUserIdChanging(value);
                ReportPropertyChanging("UserId");
                _UserId = StructuralObject.SetValidValue(value, "UserId");
                ReportPropertyChanged("UserId");
                OnUserIdChanged();
            }
        }
        private global::System.Guid _UserId;
        partial void OnUserIdChanging(global::System.Guid value);
        partial void OnUserIdChanged();
    
        /// <summary>
        /// Nullable int mapped with IsNullable=true; the Nullable overload of SetValidValue passes
        /// null through, so clearing this filter is done by assigning null.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public Nullable<int> Application
        {
            get
            {
                return _Application;
            }
            set
            {
                OnApplicationChanging(value);
                ReportPropertyChanging("Application");
                _Application = StructuralObject.SetValidValue(value, "Application");
                ReportPropertyChanged("Application");
                OnApplicationChanged();
            }
        }
        private Nullable<int> _Application;
        partial void OnApplicationChanging(Nullable<int> value);
        partial void OnApplicationChanged();
    
        /// <summary>
        /// ExamTypeFilterId, BedFilterId and WorkflowStateFilterId are plain nullable Guid columns;
        /// this class declares no navigation property for them, so nothing here checks that an id
        /// refers to an existing row.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public Nullable<global::System.Guid> ExamTypeFilterId
        {
            get
            {
                return _ExamTypeFilterId;
            }
            set
            {
                OnExamTypeFilterIdChanging(value);
                ReportPropertyChanging("ExamTypeFilterId");
                _ExamTypeFilterId = StructuralObject.SetValidValue(value, "ExamTypeFilterId");
                ReportPropertyChanged("ExamTypeFilterId");
                OnExamTypeFilterIdChanged();
            }
        }
        private Nullable<global::System.Guid> _ExamTypeFilterId;
        partial void OnExamTypeFilterIdChanging(Nullable<global::System.Guid> value);
        partial void OnExamTypeFilterIdChanged();
    
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public Nullable<global::System.Guid> BedFilterId
        {
            get
            {
                return _BedFilterId;
            }
            set
            {
                OnBedFilterIdChanging(value);
                ReportPropertyChanging("BedFilterId");
                _BedFilterId = StructuralObject.SetValidValue(value, "BedFilterId");
                ReportPropertyChanged("BedFilterId");
                OnBedFilterIdChanged();
            }
        }
        private Nullable<global::System.Guid> _BedFilterId;
        partial void OnBedFilterIdChanging(Nullable<global::System.Guid> value);
        partial void OnBedFilterIdChanged();
    
        /// <summary>
        /// FreeTextFilter passes true as the isNullable argument, so null is stored as given; with
        /// false, SetValidValue would throw ConstraintException on null, as the ServerType.Name
        /// setter does.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public string FreeTextFilter
        {
            get
            {
                return _FreeTextFilter;
            }
            set
            {
                OnFreeTextFilterChanging(value);
                ReportPropertyChanging("FreeTextFilter");
                // Only null is checked by SetValidValue; an empty string or text of any length is
                // stored as is.
                _FreeTextFilter = StructuralObject.SetValidValue(value, true, "FreeTextFilter");
                ReportPropertyChanged("FreeTextFilter");
                OnFreeTextFilterChanged();
            }
        }
        private string _FreeTextFilter;
        partial void OnFreeTextFilterChanging(string value);
        partial void OnFreeTextFilterChanged();
    
        /// <summary>
        /// AssignedToMeFilter, IncludeArchivedFilter and ReadyToTransferFilter are three-state
        /// values: null is distinct from an explicit false, so code reading them must handle all
        /// three cases.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public Nullable<bool> AssignedToMeFilter
        {
            get
            {
                return _AssignedToMeFilter;
            }
            set
            {
                OnAssignedToMeFilterChanging(value);
                ReportPropertyChanging("AssignedToMeFilter");
                _AssignedToMeFilter = StructuralObject.SetValidValue(value, "AssignedToMeFilter");
                ReportPropertyChanged("AssignedToMeFilter");
                OnAssignedToMeFilterChanged();
            }
        }
        private Nullable<bool> _AssignedToMeFilter;
        partial void OnAssignedToMeFilterChanging(Nullable<bool> value);
        partial void OnAssignedToMeFilterChanged();
    
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public Nullable<bool> IncludeArchivedFilter
        {
            get
            {
                return _IncludeArchivedFilter;
            }
            set
            {
                OnIncludeArchivedFilterChanging(value);
                ReportPropertyChanging("IncludeArchivedFilter");
                _IncludeArchivedFilter = StructuralObject.SetValidValue(value, "IncludeArchivedFilter");
                ReportPropertyChanged("IncludeArchivedFilter");
                OnIncludeArchivedFilterChanged();
            }
        }
        private Nullable<bool> _IncludeArchivedFilter;
        partial void OnIncludeArchivedFilterChanging(Nullable<bool> value);
        partial void OnIncludeArchivedFilterChanged();
    
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public Nullable<bool> ReadyToTransferFilter
        {
            get
            {
                return _ReadyToTransferFilter;
            }
            set
            {
                OnReadyToTransferFilterChanging(value);
                ReportPropertyChanging("ReadyToTransferFilter");
                _ReadyToTransferFilter = StructuralObject.SetValidValue(value, "ReadyToTransferFilter");
                ReportPropertyChanged("ReadyToTransferFilter");
                OnReadyToTransferFilterChanged();
            }
        }
        private Nullable<bool> _ReadyToTransferFilter;
        partial void OnReadyToTransferFilterChanging(Nullable<bool> value);
        partial void OnReadyToTransferFilterChanged();
    
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public Nullable<global::System.Guid> WorkflowStateFilterId
        {
            get
            {
                return _WorkflowStateFilterId;
            }
            set
            {
                OnWorkflowStateFilterIdChanging(value);
                ReportPropertyChanging("WorkflowStateFilterId");
                _WorkflowStateFilterId = StructuralObject.SetValidValue(value, "WorkflowStateFilterId");
                ReportPropertyChanged("WorkflowStateFilterId");
                OnWorkflowStateFilterIdChanged();
            }
        }
        private Nullable<global::System.Guid> _WorkflowStateFilterId;
        partial void OnWorkflowStateFilterIdChanging(Nullable<global::System.Guid> value);
        partial void OnWorkflowStateFilterIdChanged();
    
        /// <summary>
        /// TimeFromFilter and TimeToFilter are set independently; no setter compares them, so a
        /// from value later than the to value is stored without complaint.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public Nullable<global::System.DateTime> TimeFromFilter
        {
            get
            {
                return _TimeFromFilter;
            }
            set
            {
                OnTimeFromFilterChanging(value);
                ReportPropertyChanging("TimeFromFilter");
                // A DateTime is stored exactly as assigned, including its Kind; no conversion to
                // or from UTC happens here.
                _TimeFromFilter = StructuralObject.SetValidValue(value, "TimeFromFilter");
                ReportPropertyChanged("TimeFromFilter");
                OnTimeFromFilterChanged();
            }
        }
        private Nullable<global::System.DateTime> _TimeFromFilter;
        partial void OnTimeFromFilterChanging(Nullable<global::System.DateTime> value);
        partial void OnTimeFromFilterChanged();
    
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public Nullable<global::System.DateTime> TimeToFilter
        {
            get
            {
                return _TimeToFilter;
            }
            set
            {
                OnTimeToFilterChanging(value);
                ReportPropertyChanging("TimeToFilter");
                _TimeToFilter = StructuralObject.SetValidValue(value, "TimeToFilter");
                ReportPropertyChanged("TimeToFilter");
                OnTimeToFilterChanged();
            }
        }
        private Nullable<global::System.DateTime> _TimeToFilter;
        partial void OnTimeToFilterChanging(Nullable<global::System.DateTime> value);
        partial void OnTimeToFilterChanged();
    
        /// <summary>
        /// SortedColumnFilter is free text; no setter checks it against any column name, and null
        /// is accepted because isNullable is true.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public string SortedColumnFilter
        {
            get
            {
                return _SortedColumnFilter;
            }
            set
            {
                OnSortedColumnFilterChanging(value);
                ReportPropertyChanging("SortedColumnFilter");
                _SortedColumnFilter = StructuralObject.SetValidValue(value, true, "SortedColumnFilter");
                ReportPropertyChanged("SortedColumnFilter");
                OnSortedColumnFilterChanged();
            }
        }
        private string _SortedColumnFilter;
        partial void OnSortedColumnFilterChanging(string value);
        partial void OnSortedColumnFilterChanged();
    
        /// <summary>
        /// SortAscendingFilter null is distinct from false; no default sort direction is chosen
        /// anywhere in this class.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public Nullable<bool> SortAscendingFilter
        {
            get
            {
                return _SortAscendingFilter;
            }
            set
            {
                OnSortAscendingFilterChanging(value);
                ReportPropertyChanging("SortAscendingFilter");
                _SortAscendingFilter = StructuralObject.SetValidValue(value, "SortAscendingFilter");
                ReportPropertyChanged("SortAscendingFilter");
                OnSortAscendingFilterChanged();
            }
        }
        private Nullable<bool> _SortAscendingFilter;
        partial void OnSortAscendingFilterChanging(Nullable<bool> value);
        partial void OnSortAscendingFilterChanged();

        #endregion
    
    
    }
}
