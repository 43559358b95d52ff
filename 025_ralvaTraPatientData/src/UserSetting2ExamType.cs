/*
 * Defines the link entity that gives one user setting a chosen perspective for one exam type,
 * keyed by the pair of UserSettingId and ExamTypeId. UserSetting.GetDefaultPerspectiveForExamType
 * reads PerspectiveId from these rows. Equals and GetHashCode are overridden so that two rows
 * count as the same when their key pair matches, whatever their perspective.
 */
namespace ralvaTra.Patient.Data
{
    using System;
    using System.Data.Objects.DataClasses;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;

    [Serializable]
    [DataContract(IsReference=true)]
    [EdmEntityTypeAttribute(NamespaceName="ralvaTra.Patient.Data.PatManModel", Name="UserSetting2ExamType")]
    public partial class UserSetting2ExamType : EntityObject
    {

        #region Factory Method
    
        /// <summary>
        /// Create a new UserSetting2ExamType object.
        /// </summary>
        /// <param name="userSettingId">Initial value of the UserSettingId property</param>
        /// <param name="examTypeId">Initial value of the ExamTypeId property</param>
        /// <param name="perspectiveId">Initial value of the PerspectiveId property</param>
        public static UserSetting2ExamType CreateUserSetting2ExamType(global::System.Guid userSettingId, global::System.Guid examTypeId, global::System.Guid perspectiveId)
        {
            // All three values are non-nullable Guids, so every row made here has both key parts
            // and a perspective set.
            return new UserSetting2ExamType
            {
                UserSettingId = userSettingId, 
                ExamTypeId = examTypeId, 
                PerspectiveId = perspectiveId, 
            };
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
                // Both key parts use this compare-first setter, so setting a key part to its
                // current value raises no change events.
                if (this._UserSettingId != value)
                {
                    this.UserSettingIdChanging(value);
                    this.ReportPropertyChanging("UserSettingId");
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
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid ExamTypeId
        {
            get
            {
                return this._ExamTypeId;
            }
            set
            {
                if (this._ExamTypeId != value)
                {
                    this.ExamTypeIdChanging(value);
                    this.ReportPropertyChanging("ExamTypeId");
                    this._ExamTypeId = StructuralObject.SetValidValue(value, "ExamTypeId");
                    this.ReportPropertyChanged("ExamTypeId");
                    this.ExamTypeIdChanged();
                }
            }
        }
        private global::System.Guid _ExamTypeId;
        partial void ExamTypeIdChanging(global::System.Guid value);
        partial void ExamTypeIdChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid PerspectiveId
        {
            get
            {
                return this._PerspectiveId;
            }
            set
            {
                // The perspective is not part of the key, so the setter reports a change on every
                // assignment, including one that repeats the current value.
                this.PerspectiveIdChanging(value);
                this.ReportPropertyChanging("PerspectiveId");
                this._PerspectiveId = StructuralObject.SetValidValue(value, "PerspectiveId");
                this.ReportPropertyChanged("PerspectiveId");
                this.PerspectiveIdChanged();
            }
        }
        private global::System.Guid _PerspectiveId;
        partial void PerspectiveIdChanging(global::System.Guid value);
        partial void PerspectiveIdChanged();

        #endregion

        #region Business logic
        public override bool Equals(object obj)
        {
            // The as cast yields null for a null argument and for any object of another type, and
            // both cases return false.
            var item = obj as UserSetting2ExamType;
            if (item == null)
                return false;

            // PerspectiveId is left out of the comparison, so two rows for the same setting and
            // exam type compare equal even when they point at different perspectives.
            return UserSettingId == item.UserSettingId && ExamTypeId == item.ExamTypeId;
        }

        public override int GetHashCode()
        {
            // The hash combines only the two key Guids, which keeps it consistent with Equals:
            // equal pairs always give equal hashes. For example, part hashes 6 and 3 give 6 XOR 3
            // = 5.
            return (UserSettingId.GetHashCode() ^ ExamTypeId.GetHashCode());
        }

        #endregion
    }
}
