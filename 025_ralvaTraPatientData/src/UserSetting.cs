/*
 * Defines the persisted per-user settings entity: a Guid key, optional display and filter values,
 * a LastUpdated stamp, and a collection of link rows that map exam types to perspectives. Every
 * scalar setter sends its value through partial hook methods and the change-tracking calls
 * inherited from EntityObject, in a fixed order. CreateDefaultUserSetting builds a new row from
 * DefaultUserSetting values. GetDefaultPerspectiveForExamType searches the link collection for one
 * exam type. UniqueId hands the key to synchronisation code through ISyncable.
 */
namespace ralvaTra.Patient.Data
{
    using System;
    using System.Data.Objects.DataClasses;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;
    using ralvaTra.Patient.Extensions;
    using Toolbox.Utils;

    [Serializable]
    [DataContract(IsReference=true)]
    [EdmEntityTypeAttribute(NamespaceName="ralvaTra.Patient.Data.PatManModel", Name="UserSetting")]
    public partial class UserSetting : EntityObject, System.ComponentModel.INotifyPropertyChanged, ISyncable
    {
        #region Factory Method
        /// <summary>
        /// Create a new UserSetting object.
        /// </summary>
        /// <param name="userSettingId">Initial value of the UserSettingId property</param>
        public static UserSetting CreateUserSetting(global::System.Guid userSettingId)
        {
            // Only the key is set, so UseWord, NotchFilterFrequency and the other nullable
            // settings stay null until assigned; use CreateDefaultUserSetting when a filled-in row
            // is wanted.
            return new UserSetting { UserSettingId = userSettingId };
        }
        #endregion
        #region Primitive Properties
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid UserSettingId
        {
            get
            {
                return this._UserSettingId;
            }
            set
            {
                // The key setter acts only when the value differs, so assigning the current key
                // again raises no change notification and calls no hook.
                if (this._UserSettingId != value)
                {
                    // The order is the partial Changing hook, then ReportPropertyChanging, the
                    // store, ReportPropertyChanged and the Changed hook; the inherited tracking
                    // pair must bracket the field write so the change tracker sees both the old
                    // and the new value.
                    this.UserSettingIdChanging(value);
                    this.ReportPropertyChanging("UserSettingId");
                    // For a Guid, SetValidValue hands the value back, so the field receives
                    // exactly what was passed.
                    this._UserSettingId = StructuralObject.SetValidValue(value, "UserSettingId");
                    this.ReportPropertyChanged("UserSettingId");
                    this.UserSettingIdChanged();
                }
            }
        }
        private global::System.Guid _UserSettingId;
        partial void UserSettingIdChanging(global::System.Guid value);
        partial void UserSettingIdChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Boolean> UseWord
        {
            get
            {
                return this._UseWord;
            }
            set
            {
                // Unlike the key, non-key setters compare nothing and raise the full set of change
                // events on every assignment, even when the value is unchanged.
                this.UseWordChanging(value);
                this.ReportPropertyChanging("UseWord");
                this._UseWord = StructuralObject.SetValidValue(value, "UseWord");
                this.ReportPropertyChanged("UseWord");
                this.UseWordChanged();
            }
        }
        private Nullable<global::System.Boolean> _UseWord;
        partial void UseWordChanging(Nullable<global::System.Boolean> value);
        partial void UseWordChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Double> NotchFilterFrequency
        {
            get
            {
                return this._NotchFilterFrequency;
            }
            set
            {
                this.NotchFilterFrequencyChanging(value);
                this.ReportPropertyChanging("NotchFilterFrequency");
                this._NotchFilterFrequency = StructuralObject.SetValidValue(value, "NotchFilterFrequency");
                this.ReportPropertyChanged("NotchFilterFrequency");
                this.NotchFilterFrequencyChanged();
            }
        }
        /// <summary>
        /// CreateDefaultUserSetting never sets this field, so a row made there keeps a null notch
        /// filter frequency until something assigns one.
        /// </summary>
        private Nullable<global::System.Double> _NotchFilterFrequency;
        partial void NotchFilterFrequencyChanging(Nullable<global::System.Double> value);
        partial void NotchFilterFrequencyChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Guid> DefaultPerspectiveId
        {
            get
            {
                return this._DefaultPerspectiveId;
            }
            set
            {
                this.DefaultPerspectiveIdChanging(value);
                this.ReportPropertyChanging("DefaultPerspectiveId");
                this._DefaultPerspectiveId = StructuralObject.SetValidValue(value, "DefaultPerspectiveId");
                this.ReportPropertyChanged("DefaultPerspectiveId");
                this.DefaultPerspectiveIdChanged();
            }
        }
        private Nullable<global::System.Guid> _DefaultPerspectiveId;
        partial void DefaultPerspectiveIdChanging(Nullable<global::System.Guid> value);
        partial void DefaultPerspectiveIdChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Double> DefaultPagingSpeed
        {
            get
            {
                return this._DefaultPagingSpeed;
            }
            set
            {
                this.DefaultPagingSpeedChanging(value);
                this.ReportPropertyChanging("DefaultPagingSpeed");
                this._DefaultPagingSpeed = StructuralObject.SetValidValue(value, "DefaultPagingSpeed");
                this.ReportPropertyChanged("DefaultPagingSpeed");
                this.DefaultPagingSpeedChanged();
            }
        }
        private Nullable<global::System.Double> _DefaultPagingSpeed;
        partial void DefaultPagingSpeedChanging(Nullable<global::System.Double> value);
        partial void DefaultPagingSpeedChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Int32> PaperspeedUnit
        {
            get
            {
                return this._PaperspeedUnit;
            }
            set
            {
                this.PaperspeedUnitChanging(value);
                this.ReportPropertyChanging("PaperspeedUnit");
                // The value is stored as a plain nullable int; CreateDefaultUserSetting fills it
                // by casting DefaultUserSetting.PaperspeedUnit to int.
                this._PaperspeedUnit = StructuralObject.SetValidValue(value, "PaperspeedUnit");
                this.ReportPropertyChanged("PaperspeedUnit");
                this.PaperspeedUnitChanged();
            }
        }
        private Nullable<global::System.Int32> _PaperspeedUnit;
        partial void PaperspeedUnitChanging(Nullable<global::System.Int32> value);
        partial void PaperspeedUnitChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Int32> SensitivityUnit
        {
            get
            {
                return this._SensitivityUnit;
            }
            set
            {
                this.SensitivityUnitChanging(value);
                this.ReportPropertyChanging("SensitivityUnit");
                this._SensitivityUnit = StructuralObject.SetValidValue(value, "SensitivityUnit");
                this.ReportPropertyChanged("SensitivityUnit");
                this.SensitivityUnitChanged();
            }
        }
        private Nullable<global::System.Int32> _SensitivityUnit;
        partial void SensitivityUnitChanging(Nullable<global::System.Int32> value);
        partial void SensitivityUnitChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Int32> TimelinePosition
        {
            get
            {
                return this._TimelinePosition;
            }
            set
            {
                this.TimelinePositionChanging(value);
                this.ReportPropertyChanging("TimelinePosition");
                this._TimelinePosition = StructuralObject.SetValidValue(value, "TimelinePosition");
                this.ReportPropertyChanged("TimelinePosition");
                this.TimelinePositionChanged();
            }
        }
        private Nullable<global::System.Int32> _TimelinePosition;
        partial void TimelinePositionChanging(Nullable<global::System.Int32> value);
        partial void TimelinePositionChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.DateTime> LastUpdated
        {
            get
            {
                return this._LastUpdated;
            }
            set
            {
                this.LastUpdatedChanging(value);
                this.ReportPropertyChanging("LastUpdated");
                // Nothing in this class writes LastUpdated, and CreateDefaultUserSetting leaves it
                // null.
                this._LastUpdated = StructuralObject.SetValidValue(value, "LastUpdated");
                this.ReportPropertyChanged("LastUpdated");
                this.LastUpdatedChanged();
            }
        }
        private Nullable<global::System.DateTime> _LastUpdated;
        partial void LastUpdatedChanging(Nullable<global::System.DateTime> value);
        partial void LastUpdatedChanged();
    
        #endregion
    
        #region Navigation Properties
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnore()]
        [SoapIgnore()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("ralvaTra.Patient.Data.PatManModel", "FK_UserSetting2ExamType_UserSetting1", "UserSetting2ExamType")]
        public EntityCollection<UserSetting2ExamType> UserSetting2ExamType
        {
            get
            {
                // The relationship manager resolves the link rows through the
                // FK_UserSetting2ExamType_UserSetting1 association; the qualified relationship
                // name and the role name must both match the model, or the lookup fails at run
                // time.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<UserSetting2ExamType>("ralvaTra.Patient.Data.PatManModel.FK_UserSetting2ExamType_UserSetting1", "UserSetting2ExamType");
            }
            set
            {
                // A null assignment is ignored, so the existing collection stays in place; a
                // non-null collection is handed to InitializeRelatedCollection instead of being
                // stored in a field.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<UserSetting2ExamType>("ralvaTra.Patient.Data.PatManModel.FK_UserSetting2ExamType_UserSetting1", "UserSetting2ExamType", value);
                }
            }
        }

        #endregion
        #region Business logic

        #region Syncronization

        public Guid UniqueId
        {
            // Synchronisation sees the entity key itself as the unique id, so changing
            // UserSettingId also changes the id seen by sync code.
            get { return UserSettingId; }
            // Assigning UniqueId always throws, so the id can only be changed through
            // UserSettingId.
            set { throw new NotImplementedException(); }
        }

        #endregion

        public static UserSetting CreateDefaultUserSetting()
        {
            // Each call draws a new random key from Guid.NewGuid, so two default settings rows
            // never share a key. The unit and timeline values are cast to int because the entity
            // stores them as nullable ints, and NotchFilterFrequency and LastUpdated stay null.
            return new UserSetting()
                {
                    UserSettingId = Guid.NewGuid(),
                    UseWord = DefaultUserSetting.UseWord,
                    SensitivityUnit = (int)DefaultUserSetting.SensitivityUnit,
                    PaperspeedUnit = (int)DefaultUserSetting.PaperspeedUnit,
                    DefaultPagingSpeed = DefaultUserSetting.PagingSpeed,
                    DefaultPerspectiveId = DefaultUserSetting.ReaderPerspectiveId,
                    TimelinePosition = (int)DefaultUserSetting.TimeLinePosition
                };
        }

        public Guid GetDefaultPerspectiveForExamType(Guid examTypeId)
        {
            // SingleOrDefault returns null when no link row has this exam type and throws
            // InvalidOperationException when more than one matches. Only rows already in the
            // UserSetting2ExamType collection are searched.
            var ex = UserSetting2ExamType.SingleOrDefault(x => x.ExamTypeId == examTypeId);
            // With no matching row the method returns Guid.Empty. For example, a setting with one
            // link row for exam type A returns that row's PerspectiveId for A and Guid.Empty for
            // any other exam type.
            if (ex != null)
                return ex.PerspectiveId;
            else
                return Guid.Empty;
        }
        #endregion
    }
}
