using System;
using System.ComponentModel;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace ralvaTra.Patient.Data
{
    #region Entities
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [EdmEntityTypeAttribute(NamespaceName="ralvaTra.Patient.Data.PatManModel", Name="ExamAccess")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public class ExamAccess : EntityObject
    {
        #region Factory Method

        /// <summary>
        /// Create a new ExamAccess object.
        /// </summary>
        /// <param name="examAccessId">Initial value of the ExamAccessId property.</param>
        /// <param name="examId">Initial value of the ExamId property.</param>
        /// <param name="userId">Initial value of the UserId property.</param>
        /// <param name="accessLevel">Initial value of the AccessLevel property.</param>
        /// <param name="dateGranted">Initial value of the DateGranted property.</param>
        public static ExamAccess CreateExamAccess(global::System.Guid examAccessId, global::System.Guid examId, global::System.Guid userId, global::System.Int32 accessLevel, global::System.DateTime dateGranted)
        {
            ExamAccess examAccess = new ExamAccess();
            examAccess.ExamAccessId = examAccessId;
            examAccess.ExamId = examId;
            examAccess.UserId = userId;
            examAccess.AccessLevel = accessLevel;
            examAccess.DateGranted = dateGranted;
            return examAccess;
        }

        #endregion
        #region Primitive Properties

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid ExamAccessId
        {
            get
            {
                return _ExamAccessId;
            }
            set
            {
                if (_ExamAccessId != value)
                {
                    ReportPropertyChanging("ExamAccessId");
                    _ExamAccessId = StructuralObject.SetValidValue(value, "ExamAccessId");
                    ReportPropertyChanged("ExamAccessId");
                }
            }
        }
        private global::System.Guid _ExamAccessId;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid ExamId
        {
            get
            {
                return _ExamId;
            }
            set
            {
                ReportPropertyChanging("ExamId");
                _ExamId = StructuralObject.SetValidValue(value, "ExamId");
                ReportPropertyChanged("ExamId");
            }
        }
        private global::System.Guid _ExamId;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid UserId
        {
            get
            {
                return _UserId;
            }
            set
            {
                ReportPropertyChanging("UserId");
                _UserId = StructuralObject.SetValidValue(value, "UserId");
                ReportPropertyChanged("UserId");
            }
        }
        private global::System.Guid _UserId;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 AccessLevel
        {
            get
            {
                return _AccessLevel;
            }
            set
            {
                ReportPropertyChanging("AccessLevel");
                _AccessLevel = StructuralObject.SetValidValue(value, "AccessLevel");
                ReportPropertyChanged("AccessLevel");
            }
        }
        private global::System.Int32 _AccessLevel;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.DateTime DateGranted
        {
            get
            {
                return _DateGranted;
            }
            set
            {
                ReportPropertyChanging("DateGranted");
                _DateGranted = StructuralObject.SetValidValue(value, "DateGranted");
                ReportPropertyChanged("DateGranted");
            }
        }
        private global::System.DateTime _DateGranted;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.DateTime> DateExpired
        {
            get
            {
                return _DateExpired;
            }
            set
            {
                ReportPropertyChanging("DateExpired");
                _DateExpired = StructuralObject.SetValidValue(value, "DateExpired");
                ReportPropertyChanged("DateExpired");
            }
        }
        private Nullable<global::System.DateTime> _DateExpired;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String EmailAddress
        {
            get
            {
                return _EmailAddress;
            }
            set
            {
                ReportPropertyChanging("EmailAddress");
                _EmailAddress = StructuralObject.SetValidValue(value, true, "EmailAddress");
                ReportPropertyChanged("EmailAddress");
            }
        }
        private global::System.String _EmailAddress;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String Password
        {
            get
            {
                return _Password;
            }
            set
            {
                ReportPropertyChanging("Password");
                _Password = StructuralObject.SetValidValue(value, true, "Password");
                ReportPropertyChanged("Password");
            }
        }
        private global::System.String _Password;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Boolean> Verified
        {
            get
            {
                return _Verified;
            }
            set
            {
                ReportPropertyChanging("Verified");
                _Verified = StructuralObject.SetValidValue(value, "Verified");
                ReportPropertyChanged("Verified");
            }
        }
        private Nullable<global::System.Boolean> _Verified;

        #endregion

        #region Navigation Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("ralvaTra.Patient.Data.PatManModel", "FK_ExamAccess_Exam", "Exam")]
        public Exam Exam
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Exam>("ralvaTra.Patient.Data.PatManModel.FK_ExamAccess_Exam", "Exam").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Exam>("ralvaTra.Patient.Data.PatManModel.FK_ExamAccess_Exam", "Exam").Value = value;
            }
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<Exam> ExamReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Exam>("ralvaTra.Patient.Data.PatManModel.FK_ExamAccess_Exam", "Exam");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<Exam>("ralvaTra.Patient.Data.PatManModel.FK_ExamAccess_Exam", "Exam", value);
                }
            }
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("ralvaTra.Patient.Data.PatManModel", "FK_ExamAccess_User", "User")]
        public User User
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<User>("ralvaTra.Patient.Data.PatManModel.FK_ExamAccess_User", "User").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<User>("ralvaTra.Patient.Data.PatManModel.FK_ExamAccess_User", "User").Value = value;
            }
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<User> UserReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<User>("ralvaTra.Patient.Data.PatManModel.FK_ExamAccess_User", "User");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<User>("ralvaTra.Patient.Data.PatManModel.FK_ExamAccess_User", "User", value);
                }
            }
        }

        #endregion

    }
    #endregion
}
