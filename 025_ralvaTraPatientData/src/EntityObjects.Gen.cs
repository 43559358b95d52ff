using System;
using System.Linq;

#region EDM Relationship Metadata

[assembly: global::System.Data.Objects.DataClasses.EdmRelationship("ralvaTra.Patient.Data.PatManModel", "FK_ReportType2UserGroup_ReportType", "ReportType", global::System.Data.Metadata.Edm.RelationshipMultiplicity.One, typeof(global::ralvaTra.Patient.Data.ReportType), "ReportType2UserGroup", global::System.Data.Metadata.Edm.RelationshipMultiplicity.Many, typeof(global::ralvaTra.Patient.Data.ReportType2UserGroup))]
[assembly: global::System.Data.Objects.DataClasses.EdmRelationship("ralvaTra.Patient.Data.PatManModel", "FK_ResultToFieldValue_ReportField", "ReportField", global::System.Data.Metadata.Edm.RelationshipMultiplicity.One, typeof(global::ralvaTra.Patient.Data.ReportField), "ResultToFieldValue", global::System.Data.Metadata.Edm.RelationshipMultiplicity.Many, typeof(global::ralvaTra.Patient.Data.ResultToFieldValue))]
// ResultGroup and ResultToValueDates are defined nowhere (no class, no navigation property), so this relationship is left out:
// [assembly: global::System.Data.Objects.DataClasses.EdmRelationship("ralvaTra.Patient.Data.PatManModel", "FK_ResultToValueDates_ResultGroup", "ResultGroup", global::System.Data.Metadata.Edm.RelationshipMultiplicity.One, typeof(global::ralvaTra.Patient.Data.ResultGroup), "ResultToValueDates", global::System.Data.Metadata.Edm.RelationshipMultiplicity.Many, typeof(global::ralvaTra.Patient.Data.ResultToValueDates))]

#endregion

namespace ralvaTra.Patient.Data
{
    #region Entities
    
    /// <summary>
    /// A report definition with an optional binary template. Access to it is limited to the user
    /// groups held in its ReportType2UserGroup link entities. The unmapped UserGroups collection
    /// mirrors those links as UserGroup objects, so that binding code can edit groups and have the
    /// link rows follow.
    /// </summary>
    [global::System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="ralvaTra.Patient.Data.PatManModel", Name="ReportType")]
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    [global::System.Serializable()]
    public class ReportType : global::System.Data.Objects.DataClasses.EntityObject, IMembershipInfo, ISyncable
    {
        #region Factory Method
        
        /// <summary>
        /// Create a new ReportType object.
        /// </summary>
        /// <param name="reportTypeId">Initial value of the ReportTypeId property.</param>
        /// <param name="name">Initial value of the Name property.</param>
        /// <param name="lastChanged">Initial value of the LastChanged property.</param>
        /// <param name="isExternal">Initial value of the IsExternal property.</param>
        public static ReportType CreateReportType(global::System.Guid reportTypeId, global::System.String name, global::System.DateTime lastChanged, global::System.Boolean isExternal)
        {
            // Each required column is set through its property setter, so the same null checks and
            // change notifications apply as for later edits. Template, IsWordOnly, Deleted and
            // ReportFileType stay null until they are set.
            ReportType reportType = new ReportType();
            reportType.ReportTypeId = reportTypeId;
            reportType.Name = name;
            reportType.LastChanged = lastChanged;
            reportType.IsExternal = isExternal;
            return reportType;
        }
        #endregion
        #region Primitive Properties
        
        /// <summary>
        /// Entity key column. It is the value copied into each new link row, so it should be set
        /// before any group is added to UserGroups.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Guid ReportTypeId
        {
            get
            {
                return _ReportTypeId;
            }
            set
            {
                // Because of this equality check, assigning the key its current value raises no
                // change events at all.
                if (_ReportTypeId != value)
                {
                    ReportPropertyChanging("ReportTypeId");
                    _ReportTypeId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "ReportTypeId");
                    ReportPropertyChanged("ReportTypeId");
                }
            }
        }
        private global::System.Guid _ReportTypeId;
        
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
                // Unlike the key, this setter raises both notifications even when the new name
                // equals the old one.
                ReportPropertyChanging("Name");
                // The false argument marks the column non-nullable, so a null name is rejected
                // with an exception and the field keeps its old value.
                _Name = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false, "Name");
                ReportPropertyChanged("Name");
            }
        }
        private global::System.String _Name;
        
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Byte[] Template
        {
            get
            {
                return global::System.Data.Objects.DataClasses.StructuralObject.GetValidValue(_Template);
            }
            set
            {
                ReportPropertyChanging("Template");
                // The true argument allows null here, so a report type can exist without any
                // template.
                _Template = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, true, "Template");
                ReportPropertyChanged("Template");
            }
        }
        private global::System.Byte[] _Template;
        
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
                ReportPropertyChanging("LastChanged");
                _LastChanged = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "LastChanged");
                ReportPropertyChanged("LastChanged");
            }
        }
        private global::System.DateTime _LastChanged;
        
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Boolean IsExternal
        {
            get
            {
                return _IsExternal;
            }
            set
            {
                ReportPropertyChanging("IsExternal");
                _IsExternal = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "IsExternal");
                ReportPropertyChanged("IsExternal");
            }
        }
        private global::System.Boolean _IsExternal;
        
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public Nullable<global::System.Boolean> IsWordOnly
        {
            get
            {
                return _IsWordOnly;
            }
            set
            {
                ReportPropertyChanging("IsWordOnly");
                _IsWordOnly = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "IsWordOnly");
                ReportPropertyChanged("IsWordOnly");
            }
        }
        private Nullable<global::System.Boolean> _IsWordOnly;
        
        /// <summary>
        /// Mark as deleted
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public Nullable<global::System.Boolean> Deleted
        {
            get
            {
                return _Deleted;
            }
            set
            {
                ReportPropertyChanging("Deleted");
                _Deleted = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "Deleted");
                ReportPropertyChanged("Deleted");
            }
        }
        private Nullable<global::System.Boolean> _Deleted;
        
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public Nullable<global::System.Int32> ReportFileType
        {
            get
            {
                return _ReportFileType;
            }
            set
            {
                ReportPropertyChanging("ReportFileType");
                _ReportFileType = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "ReportFileType");
                ReportPropertyChanged("ReportFileType");
            }
        }
        private Nullable<global::System.Int32> _ReportFileType;
        #endregion
    
        #region Navigation Properties
        
        /// <summary>
        /// Link entities that make up the many-to-many between this report type and user groups,
        /// read through the RelationshipManager by the relationship name and the
        /// "ReportType2UserGroup" role.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("ralvaTra.Patient.Data.PatManModel", "FK_ReportType2UserGroup_ReportType", "ReportType2UserGroup")]
        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        [global::System.Xml.Serialization.SoapIgnoreAttribute()]
        public global::System.Data.Objects.DataClasses.EntityCollection<global::ralvaTra.Patient.Data.ReportType2UserGroup> ReportType2UserGroup
        {
            get
            {
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<global::ralvaTra.Patient.Data.ReportType2UserGroup>("ralvaTra.Patient.Data.PatManModel.FK_ReportType2UserGroup_ReportType", "ReportType2UserGroup");
            }
            set
            {
                // A null assignment is ignored. A non-null collection is handed to
                // InitializeRelatedCollection, which attaches it as this end of the relationship,
                // as happens when an entity is deserialized.
                if ((value != null))
                {
                    ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<global::ralvaTra.Patient.Data.ReportType2UserGroup>("ralvaTra.Patient.Data.PatManModel.FK_ReportType2UserGroup_ReportType", "ReportType2UserGroup", value);
                }
            }
        }
        /// <summary>
        /// Backing field for UserGroups. It has no EDM or DataMember attribute, so it is neither
        /// mapped to a column nor written by the data-contract serializer; it exists only in memory
        /// and is filled either through the setter or by PopulateUserGroups.
        /// </summary>
        private global::System.Collections.ObjectModel.ObservableCollection<global::ralvaTra.Patient.Data.UserGroup> _userGroups;
        public global::System.Collections.ObjectModel.ObservableCollection<global::ralvaTra.Patient.Data.UserGroup> UserGroups
        {
            get { return _userGroups; }
            set
            {
                // The handler is taken off the old collection before it is hooked to the new one,
                // so only the current collection changes link rows; without this, edits to a
                // discarded collection would still add or remove links.
                if (_userGroups != value)
                {
                    if (_userGroups != null)
                        _userGroups.CollectionChanged -= _UserGroupsCollectionChanged;
        
                    _userGroups = value;
        
                    if (_userGroups != null)
                        _userGroups.CollectionChanged += _UserGroupsCollectionChanged;
        
                    // OnPropertyChanged only raises PropertyChanged for binding. It does not pass
                    // through ReportPropertyChanging, so swapping the collection never marks a
                    // mapped column as modified.
                    OnPropertyChanged("UserGroups");
                }
            }
        }
        #endregion
    
        #region UserGroups
        
        /// <summary>
        /// Goes through the UserGroups setter, so every new instance, including those made by
        /// CreateReportType, starts with an empty collection that is already subscribed.
        /// </summary>
        public ReportType()
        {
            UserGroups = new global::System.Collections.ObjectModel.ObservableCollection<global::ralvaTra.Patient.Data.UserGroup>();
        }
        
        /// <summary>
        /// Keeps the link entities in step with UserGroups for each kind of CollectionChanged
        /// event. For example, adding group G adds a link (ReportTypeId, G.UserGroupId), and
        /// removing G removes the link with that group id. A Replace event carries both lists, so
        /// the new group's link is added before the old group's link is removed.
        /// </summary>
        private void _UserGroupsCollectionChanged(object sender, global::System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // A Move event only changes the order of groups, so the link rows stay as they are.
            if (e.Action == global::System.Collections.Specialized.NotifyCollectionChangedAction.Move)
                return;
        
            // A Reset event, which Clear() raises, carries neither NewItems nor OldItems, so the
            // link rows are matched against the groups left in the collection instead.
            if (e.Action == global::System.Collections.Specialized.NotifyCollectionChangedAction.Reset)
            {
                // The sender is the collection that raised the event. After Clear() it is empty,
                // so every link row fails the match and is removed.
                var remaining = (global::System.Collections.Generic.IEnumerable<UserGroup>)sender;
                // ToList takes a snapshot first, because removing from ReportType2UserGroup while
                // enumerating it would break the enumeration. Example: links for groups A, B and
                // C, then Clear() leaves no groups, so all three links are removed.
                foreach (var rel in ReportType2UserGroup.Where(r => !remaining.Any(g => g.UserGroupId == r.UserGroupId)).ToList())
                    ReportType2UserGroup.Remove(rel);
                return;
            }
        
            // NewItems is set for Add and Replace events.
            if (e.NewItems != null)
            {
                foreach (UserGroup grp in e.NewItems)
                {
                    // The link takes this entity's current ReportTypeId. When this ReportType is
                    // attached to a context, Entity Framework also adds the new link entity to
                    // that context.
                    ReportType2UserGroup.Add(
                        global::ralvaTra.Patient.Data.ReportType2UserGroup.CreateReportType2UserGroup(ReportTypeId, grp.UserGroupId)
                        );
                }
            }
        
            // OldItems is set for Remove and Replace events.
            if (e.OldItems != null)
            {
                foreach (UserGroup grp in e.OldItems)
                {
                    // Single needs exactly one link row with this group id and throws
                    // InvalidOperationException when none or more than one exists. A group that
                    // was never linked therefore cannot be removed from UserGroups without an
                    // exception.
                    var rel = ReportType2UserGroup.Single(i => i.UserGroupId == grp.UserGroupId);
                    ReportType2UserGroup.Remove(rel);
                }
            }
        }
        #endregion
    
        #region Methods
        
        /// <summary>
        /// Built from the link entities, not from UserGroups. It reflects whatever links are
        /// currently in ReportType2UserGroup.
        /// </summary>
        public global::System.Collections.Generic.IEnumerable<global::System.Guid> PermittedUserGroupIds
        {
            get
            {
                // A new list is built on each read, so callers get a snapshot that later link
                // changes do not alter.
                return ReportType2UserGroup.Select(u => u.UserGroupId).ToList();
            }
        }
        
        /// <summary>
        /// Rebuilds UserGroups from a caller-supplied pool of groups. The field is assigned
        /// directly rather than through the setter, so no UserGroups PropertyChanged is raised.
        /// </summary>
        public void PopulateUserGroups(global::System.Collections.Generic.IEnumerable<UserGroup> availableUserGroups)
        {
            // Keeps only the groups whose id already has a link. Example: available A, B and C
            // with a single link for B gives a collection holding just B. The copying constructor
            // raises no CollectionChanged, so no duplicate links are created, and
            // PermittedUserGroupIds is rebuilt for every candidate group.
            _userGroups = new global::System.Collections.ObjectModel.ObservableCollection<ralvaTra.Patient.Data.UserGroup>(
                availableUserGroups.Where(x => PermittedUserGroupIds.Contains(x.UserGroupId)));
            // The handler is attached only after the collection is filled, so only later edits
            // change the link rows.
            _userGroups.CollectionChanged += _UserGroupsCollectionChanged;
        }
        
        /// <summary>
        /// Decides whether a user may see this report type.
        /// </summary>
        public bool IsUserAllowed(global::ralvaTra.Patient.Extensions.IUserInfo user)
        {
            // Admins pass at once; anyone else needs at least one group id in common with the
            // links. Example: user groups {A, B} and permitted {B} give an intersection of 1, so
            // the result is true; a report type with no links admits only admins.
            return user.Admin || user.UserGroupIds.Intersect(PermittedUserGroupIds).Count() > 0;
        }
        #endregion
    
        #region SyncProperties
        /// <summary>
        /// Exposes the mapped LastChanged column as the ISyncable timestamp; ReportType has no
        /// separate LastUpdated column.
        /// </summary>
        public System.Nullable<global::System.DateTime> LastUpdated
        {
            get { return LastChanged; }
            // Assigning null keeps the current LastChanged, since GetValueOrDefault falls back to
            // it. The LastChanged setter still runs and raises its change events.
            set { LastChanged = value.GetValueOrDefault(LastChanged); }
        }
        #endregion
    
        #region UniqueId
        /// <summary>
        /// The sync identity is the entity key, so two instances with the same ReportTypeId count
        /// as the same item.
        /// </summary>
        public System.Guid UniqueId
        {
            get { return ReportTypeId; }
            // Setting UniqueId throws NotImplementedException; the identity can only be changed
            // through ReportTypeId.
            set { throw new global::System.NotImplementedException(); }
        }
        #endregion
    }
    
    /// <summary>
    /// Relationship between ReportType and UserGroup (m:m) Items are only visible to Users in specified UserGroup
    /// </summary>
    [global::System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="ralvaTra.Patient.Data.PatManModel", Name="ReportType2UserGroup")]
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    [global::System.Serializable()]
    public class ReportType2UserGroup : global::System.Data.Objects.DataClasses.EntityObject
    {
        #region Factory Method
        
        /// <summary>
        /// Create a new ReportType2UserGroup object.
        /// </summary>
        /// <param name="reportTypeId">Initial value of the ReportTypeId property.</param>
        /// <param name="userGroupId">Initial value of the UserGroupId property.</param>
        public static ReportType2UserGroup CreateReportType2UserGroup(global::System.Guid reportTypeId, global::System.Guid userGroupId)
        {
            // Both ids together form the composite key, so one ReportType and UserGroup pair can
            // appear only once per context.
            ReportType2UserGroup reportType2UserGroup = new ReportType2UserGroup();
            reportType2UserGroup.ReportTypeId = reportTypeId;
            reportType2UserGroup.UserGroupId = userGroupId;
            return reportType2UserGroup;
        }
        #endregion
        #region Primitive Properties
        
        /// <summary>
        /// First part of the composite key; it matches the ReportTypeId of the owning ReportType
        /// when the link is made by ReportType's collection handler.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Guid ReportTypeId
        {
            get
            {
                return _ReportTypeId;
            }
            set
            {
                if (_ReportTypeId != value)
                {
                    ReportPropertyChanging("ReportTypeId");
                    _ReportTypeId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "ReportTypeId");
                    ReportPropertyChanged("ReportTypeId");
                }
            }
        }
        private global::System.Guid _ReportTypeId;
        
        /// <summary>
        /// Second part of the composite key, and the value ReportType uses to match links against
        /// UserGroup objects.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Guid UserGroupId
        {
            get
            {
                return _UserGroupId;
            }
            set
            {
                if (_UserGroupId != value)
                {
                    ReportPropertyChanging("UserGroupId");
                    _UserGroupId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "UserGroupId");
                    ReportPropertyChanged("UserGroupId");
                }
            }
        }
        private global::System.Guid _UserGroupId;
        #endregion
    
    }
    
    /// <summary>
    /// Images that are placed in Template. Tags are automatically inserted in a Report
    /// </summary>
    [global::System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="ralvaTra.Patient.Data.PatManModel", Name="ReportTypeImage")]
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    [global::System.Serializable()]
    public class ReportTypeImage : global::System.Data.Objects.DataClasses.EntityObject
    {
        #region Factory Method
        
        /// <summary>
        /// Create a new ReportTypeImage object.
        /// </summary>
        /// <param name="imageName">Initial value of the ImageName property.</param>
        /// <param name="data">Initial value of the Data property.</param>
        /// <param name="reportTypeId">Initial value of the ReportTypeId property.</param>
        /// <param name="lastChanged">Initial value of the LastChanged property.</param>
        public static ReportTypeImage CreateReportTypeImage(global::System.String imageName, global::System.Byte[] data, global::System.Guid reportTypeId, global::System.DateTime lastChanged)
        {
            // ImageName is the entity key, and Data is required; a null array makes the Data
            // setter throw.
            ReportTypeImage reportTypeImage = new ReportTypeImage();
            reportTypeImage.ImageName = imageName;
            reportTypeImage.Data = data;
            reportTypeImage.ReportTypeId = reportTypeId;
            reportTypeImage.LastChanged = lastChanged;
            return reportTypeImage;
        }
        #endregion
        #region Primitive Properties
        
        /// <summary>
        /// The name alone is the key, so within one context two images with the same name conflict
        /// even when their ReportTypeId values differ.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String ImageName
        {
            get
            {
                return _ImageName;
            }
            set
            {
                // For strings != compares by value, so reassigning an equal name raises no events.
                if (_ImageName != value)
                {
                    ReportPropertyChanging("ImageName");
                    _ImageName = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false, "ImageName");
                    ReportPropertyChanged("ImageName");
                }
            }
        }
        private global::System.String _ImageName;
        
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Byte[] Data
        {
            get
            {
                return global::System.Data.Objects.DataClasses.StructuralObject.GetValidValue(_Data);
            }
            set
            {
                ReportPropertyChanging("Data");
                // The false argument makes the image bytes required; null is rejected with an
                // exception.
                _Data = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false, "Data");
                ReportPropertyChanged("Data");
            }
        }
        private global::System.Byte[] _Data;
        
        /// <summary>
        /// A plain, required Guid column. This class declares no navigation property, so the owning
        /// report type is found only through this value.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Guid ReportTypeId
        {
            get
            {
                return _ReportTypeId;
            }
            set
            {
                ReportPropertyChanging("ReportTypeId");
                _ReportTypeId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "ReportTypeId");
                ReportPropertyChanged("ReportTypeId");
            }
        }
        private global::System.Guid _ReportTypeId;
        
        /// <summary>
        /// Optional size in the model; the setter does no range check, so zero or negative values
        /// are stored as given.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public Nullable<global::System.Int32> ImageWidth
        {
            get
            {
                return _ImageWidth;
            }
            set
            {
                ReportPropertyChanging("ImageWidth");
                _ImageWidth = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "ImageWidth");
                ReportPropertyChanged("ImageWidth");
            }
        }
        private Nullable<global::System.Int32> _ImageWidth;
        
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public Nullable<global::System.Int32> ImageHeight
        {
            get
            {
                return _ImageHeight;
            }
            set
            {
                ReportPropertyChanging("ImageHeight");
                _ImageHeight = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "ImageHeight");
                ReportPropertyChanged("ImageHeight");
            }
        }
        private Nullable<global::System.Int32> _ImageHeight;
        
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
                ReportPropertyChanging("LastChanged");
                _LastChanged = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "LastChanged");
                ReportPropertyChanged("LastChanged");
            }
        }
        private global::System.DateTime _LastChanged;
        #endregion
    
    }
    
    /// <summary>
    /// A named value type with its own nullable LastUpdated column for syncing.
    /// </summary>
    [global::System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="ralvaTra.Patient.Data.PatManModel", Name="ReportValueType")]
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    [global::System.Serializable()]
    public class ReportValueType : global::System.Data.Objects.DataClasses.EntityObject, ISyncable
    {
        #region Factory Method
        
        /// <summary>
        /// Create a new ReportValueType object.
        /// </summary>
        /// <param name="valueTypeId">Initial value of the ValueTypeId property.</param>
        /// <param name="name">Initial value of the Name property.</param>
        public static ReportValueType CreateReportValueType(global::System.Guid valueTypeId, global::System.String name)
        {
            // LastUpdated is not a factory parameter and stays null until set.
            ReportValueType reportValueType = new ReportValueType();
            reportValueType.ValueTypeId = valueTypeId;
            reportValueType.Name = name;
            return reportValueType;
        }
        #endregion
        #region Primitive Properties
        
        /// <summary>
        /// Entity key, also returned as UniqueId.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Guid ValueTypeId
        {
            get
            {
                return _ValueTypeId;
            }
            set
            {
                if (_ValueTypeId != value)
                {
                    ReportPropertyChanging("ValueTypeId");
                    _ValueTypeId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "ValueTypeId");
                    ReportPropertyChanged("ValueTypeId");
                }
            }
        }
        private global::System.Guid _ValueTypeId;
        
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
                ReportPropertyChanging("Name");
                _Name = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false, "Name");
                ReportPropertyChanged("Name");
            }
        }
        private global::System.String _Name;

        /// <summary>
        /// Unlike ReportType, this timestamp is its own mapped, nullable column, so it can really
        /// be null.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<global::System.DateTime> LastUpdated
        {
            get
            {
                return _LastUpdated;
            }
            set
            {
                ReportPropertyChanging("LastUpdated");
                _LastUpdated = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "LastUpdated");
                ReportPropertyChanged("LastUpdated");
            }
        }
        private System.Nullable<global::System.DateTime> _LastUpdated;
        #endregion

        #region UniqueId
        /// <summary>
        /// Mirrors ValueTypeId; setting it throws NotImplementedException.
        /// </summary>
        public System.Guid UniqueId
        {
            get { return ValueTypeId; }
            set { throw new global::System.NotImplementedException(); }
        }
        #endregion

    }
    
    /// <summary>
    /// History of ResultValues
    /// </summary>
    [global::System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="ralvaTra.Patient.Data.PatManModel", Name="ResultToFieldValue")]
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    [global::System.Serializable()]
    public class ResultToFieldValue : global::System.Data.Objects.DataClasses.EntityObject
    {
        #region Factory Method
        
        /// <summary>
        /// Create a new ResultToFieldValue object.
        /// </summary>
        /// <param name="reportResultId">Initial value of the ReportResultId property.</param>
        /// <param name="reportFieldId">Initial value of the ReportFieldId property.</param>
        /// <param name="reportHistoryId">Initial value of the ReportHistoryId property.</param>
        public static ResultToFieldValue CreateResultToFieldValue(global::System.Guid reportResultId, global::System.String reportFieldId, global::System.Guid reportHistoryId)
        {
            // The key is the pair of ReportResultId and the string ReportFieldId. ReportHistoryId
            // is required but not part of the key, and the three value columns are left null.
            ResultToFieldValue resultToFieldValue = new ResultToFieldValue();
            resultToFieldValue.ReportResultId = reportResultId;
            resultToFieldValue.ReportFieldId = reportFieldId;
            resultToFieldValue.ReportHistoryId = reportHistoryId;
            return resultToFieldValue;
        }
        #endregion
        #region Primitive Properties
        
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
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
                    ReportPropertyChanging("ReportResultId");
                    _ReportResultId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "ReportResultId");
                    ReportPropertyChanged("ReportResultId");
                }
            }
        }
        private global::System.Guid _ReportResultId;
        
        /// <summary>
        /// String part of the composite key. Null is rejected, and an equal string causes no change
        /// events.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String ReportFieldId
        {
            get
            {
                return _ReportFieldId;
            }
            set
            {
                if (_ReportFieldId != value)
                {
                    ReportPropertyChanging("ReportFieldId");
                    _ReportFieldId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false, "ReportFieldId");
                    ReportPropertyChanged("ReportFieldId");
                }
            }
        }
        private global::System.String _ReportFieldId;
        
        /// <summary>
        /// ValueBinary, ValueString and ValueDouble are all optional, and nothing in this class
        /// chooses among them or requires one to be set.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Byte[] ValueBinary
        {
            get
            {
                return global::System.Data.Objects.DataClasses.StructuralObject.GetValidValue(_ValueBinary);
            }
            set
            {
                ReportPropertyChanging("ValueBinary");
                _ValueBinary = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, true, "ValueBinary");
                ReportPropertyChanged("ValueBinary");
            }
        }
        private global::System.Byte[] _ValueBinary;
        
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String ValueString
        {
            get
            {
                return _ValueString;
            }
            set
            {
                ReportPropertyChanging("ValueString");
                _ValueString = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, true, "ValueString");
                ReportPropertyChanged("ValueString");
            }
        }
        private global::System.String _ValueString;
        
        /// <summary>
        /// Despite the name, the stored type is Single, a 32-bit float.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public Nullable<global::System.Single> ValueDouble
        {
            get
            {
                return _ValueDouble;
            }
            set
            {
                ReportPropertyChanging("ValueDouble");
                _ValueDouble = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "ValueDouble");
                ReportPropertyChanged("ValueDouble");
            }
        }
        private Nullable<global::System.Single> _ValueDouble;
        
        /// <summary>
        /// Required, and not part of the key, so its setter always raises change events without an
        /// equality check.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Guid ReportHistoryId
        {
            get
            {
                return _ReportHistoryId;
            }
            set
            {
                ReportPropertyChanging("ReportHistoryId");
                _ReportHistoryId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "ReportHistoryId");
                ReportPropertyChanged("ReportHistoryId");
            }
        }
        private global::System.Guid _ReportHistoryId;
        #endregion
    
        #region Navigation Properties
        
        /// <summary>
        /// The related ReportField entity through FK_ResultToFieldValue_ReportField. Its
        /// multiplicity of One means each value row belongs to a single field.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("ralvaTra.Patient.Data.PatManModel", "FK_ResultToFieldValue_ReportField", "ReportField")]
        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        [global::System.Xml.Serialization.SoapIgnoreAttribute()]
        public global::ralvaTra.Patient.Data.ReportField ReportField
        {
            get
            {
                // Returns null when the related field is neither loaded nor attached; use
                // ReportFieldReference.Load to fetch it.
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<global::ralvaTra.Patient.Data.ReportField>("ralvaTra.Patient.Data.PatManModel.FK_ResultToFieldValue_ReportField", "ReportField").Value;
            }
            set
            {
                ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<global::ralvaTra.Patient.Data.ReportField>("ralvaTra.Patient.Data.PatManModel.FK_ResultToFieldValue_ReportField", "ReportField").Value = value;
            }
        }
        /// <summary>
        /// The underlying EntityReference, used for Load, IsLoaded and EntityKey. Browsable(false)
        /// hides it from property grids.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.ComponentModel.Browsable(false)]
        public global::System.Data.Objects.DataClasses.EntityReference<global::ralvaTra.Patient.Data.ReportField> ReportFieldReference
        {
            get
            {
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<global::ralvaTra.Patient.Data.ReportField>("ralvaTra.Patient.Data.PatManModel.FK_ResultToFieldValue_ReportField", "ReportField");
            }
            set
            {
                // Null is ignored. Otherwise InitializeRelatedReference attaches the supplied
                // reference, as when the entity is deserialized.
                if ((value != null))
                {
                    ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<global::ralvaTra.Patient.Data.ReportField>("ralvaTra.Patient.Data.PatManModel.FK_ResultToFieldValue_ReportField", "ReportField", value);
                }
            }
        }
        #endregion
    
    }
    
    /// <summary>
    /// Roles and rights to edit reports and the Config DB
    /// </summary>
    [global::System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="ralvaTra.Patient.Data.PatManModel", Name="Role")]
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    [global::System.Serializable()]
    public class Role : global::System.Data.Objects.DataClasses.EntityObject, IValidationInfo, global::System.ComponentModel.IDataErrorInfo, ISyncable
    {
        #region Factory Method
        
        /// <summary>
        /// Create a new Role object.
        /// </summary>
        /// <param name="roleId">Initial value of the RoleId property.</param>
        /// <param name="roleName">Initial value of the RoleName property.</param>
        /// <param name="editConfigPermission">Initial value of the EditConfigPermission property.</param>
        public static Role CreateRole(global::System.Guid roleId, global::System.String roleName, global::System.Int32 editConfigPermission)
        {
            // Builds a role from its key, its required name and the raw integer behind
            // AccessToConfigDB; LastUpdated and Deleted stay null.
            Role role = new Role();
            role.RoleId = roleId;
            role.RoleName = roleName;
            role.EditConfigPermission = editConfigPermission;
            return role;
        }
        #endregion
        #region Primitive Properties
        
        /// <summary>
        /// Entity key, also returned as UniqueId.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Guid RoleId
        {
            get
            {
                return _RoleId;
            }
            set
            {
                if (_RoleId != value)
                {
                    ReportPropertyChanging("RoleId");
                    _RoleId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "RoleId");
                    ReportPropertyChanged("RoleId");
                }
            }
        }
        private global::System.Guid _RoleId;
        
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String RoleName
        {
            get
            {
                return _RoleName;
            }
            set
            {
                ReportPropertyChanging("RoleName");
                _RoleName = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false, "RoleName");
                ReportPropertyChanged("RoleName");
            }
        }
        private global::System.String _RoleName;
        
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public Nullable<global::System.DateTime> LastUpdated
        {
            get
            {
                return _LastUpdated;
            }
            set
            {
                ReportPropertyChanging("LastUpdated");
                _LastUpdated = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "LastUpdated");
                ReportPropertyChanged("LastUpdated");
            }
        }
        private Nullable<global::System.DateTime> _LastUpdated;
        
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public Nullable<global::System.Boolean> Deleted
        {
            get
            {
                return _Deleted;
            }
            set
            {
                ReportPropertyChanging("Deleted");
                _Deleted = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "Deleted");
                ReportPropertyChanged("Deleted");
            }
        }
        private Nullable<global::System.Boolean> _Deleted;
        
        /// <summary>
        /// Raw mapped integer. AccessToConfigDB reads and writes it as an EditConfigDBPermission.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Int32 EditConfigPermission
        {
            get
            {
                return _EditConfigPermission;
            }
            set
            {
                ReportPropertyChanging("EditConfigPermission");
                _EditConfigPermission = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "EditConfigPermission");
                ReportPropertyChanged("EditConfigPermission");
            }
        }
        private global::System.Int32 _EditConfigPermission;
        #endregion



        #region IDataErrorInfo Members
      
        /// <summary>
        /// Error for the whole object is the same as the RoleName message, because RoleName is the
        /// only column that is checked.
        /// </summary>
        public string Error
        {
            get { return this["RoleName"]; }
        }

        /// <summary>
        /// IDataErrorInfo indexer used by binding. It returns an empty string when the column is
        /// valid.
        /// </summary>
        public string this[string columnName]
        {
            get { return _GetErrorMessage(columnName); }
        }

        /// <summary>
        /// Builds the message for a single column, starting from the empty string that means "no
        /// error".
        /// </summary>
        private string _GetErrorMessage(string columnName)
        {
            string msg = string.Empty;
            string error = string.Empty;

            // Only "RoleName" has a case, so any other column name returns the empty string.
            switch (columnName)
            {
                case ("RoleName"):
                {
                    // Null, empty and whitespace-only names fail, and so do names longer than 50
                    // characters. Example: a name of 51 letters fails, while one of 50 letters
                    // passes.
                    if (string.IsNullOrWhiteSpace(RoleName) || RoleName.Length > _roleNameMaxLength)
                    {
                        // The flag chooses between the localized resource string and the built-in
                        // English text. It defaults to false.
                        if (TranslatedErrorMessages)
                            error = Localization.Strings.InvalidRoleNameString;
                        else
                            error = "The role name must be specified and cannot exceed {0} characters";

                        // {0} is replaced with the limit. Example: the English text becomes "The
                        // role name must be specified and cannot exceed 50 characters".
                        msg = string.Format(error, _roleNameMaxLength);
                    }
                    break;
                }
            }
            return msg;
        }

        #endregion

        #region private fields
        /// <summary>
        /// Upper bound for RoleName length, used in both the check and the message.
        /// </summary>
        private const UInt32 _roleNameMaxLength = 50;
        #endregion


        /// <summary>
        /// Not mapped and not a DataMember, so the choice lasts only for the life of this instance.
        /// </summary>
        public bool TranslatedErrorMessages { get;set; }


        #region ISyncable Members

        /// <summary>
        /// The sync identity is RoleId; setting it throws NotImplementedException.
        /// </summary>
        public System.Guid UniqueId
        {
            get { return RoleId; }
            set { throw new NotImplementedException(); }
        }

        #endregion

        #region Access to config DB masking
        /// <summary>
        /// Flags enum over EditConfigPermission. SaveConfig and All are aliases of CanEditConfigDB,
        /// so 1 is the only non-zero named value.
        /// </summary>
        [Flags]
        public enum EditConfigDBPermission
        {
            /// <summary>
            /// Zero is the stored value for a role that has no config DB rights.
            /// </summary>
            NoAccess = 0,
            CanEditConfigDB = 1,
            SaveConfig = CanEditConfigDB,
            All = CanEditConfigDB
        }
        /// <summary>
        /// A plain cast with no range check. Example: 0 reads as NoAccess and 1 as CanEditConfigDB,
        /// while a stored 2 comes back as an unnamed enum value.
        /// </summary>
        public EditConfigDBPermission AccessToConfigDB
        {
            get
            {
                return (EditConfigDBPermission)EditConfigPermission;
            }
            set
            {
                // Writes only on a real change, so assigning the current permission raises no
                // change events on EditConfigPermission.
                if (EditConfigPermission != (int)value)
                    EditConfigPermission = (int)value;
            }
        }
        #endregion
    }
    #endregion

}
