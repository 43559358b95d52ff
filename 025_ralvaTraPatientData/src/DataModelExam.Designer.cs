namespace ralvaTra.Patient.Data
{
    using System;
    using System.Data.Objects.DataClasses;
    using System.Runtime.Serialization;
    using System.Text;
    
    [Serializable()]
    [EdmEntityType(NamespaceName="ralvaTra.Patient.Data.PatManModel", Name="Exam2Tag")]
    [DataContract(IsReference=true)]
    public class Exam2Tag : EntityObject
    {
        private System.Guid _ExamId;
        private System.Guid _TagId;
        public static global::ralvaTra.Patient.Data.Exam2Tag CreateExam2Tag(global::System.Guid examId, global::System.Guid tagId)
        {
            return new ralvaTra.Patient.Data.Exam2Tag
            {
                ExamId = examId,
                TagId = tagId
            };
        }
        [EdmScalarProperty(EntityKeyProperty=true, IsNullable=false)]
        [DataMember()]
        public global::System.Guid ExamId
        {
            get
            {
                return this._ExamId;
            }
            set
            {
                if ((this._ExamId != value))
                {
                    this.ReportPropertyChanging("ExamId");
                    this._ExamId = StructuralObject.SetValidValue(value, "ExamId");
                    this.ReportPropertyChanged("ExamId");
                }
            }
        }
        [EdmScalarProperty(EntityKeyProperty=true, IsNullable=false)]
        [DataMember()]
        public global::System.Guid TagId
        {
            get
            {
                return this._TagId;
            }
            set
            {
                if ((this._TagId != value))
                {
                    this.ReportPropertyChanging("TagId");
                    this._TagId = StructuralObject.SetValidValue(value, "TagId");
                    this.ReportPropertyChanged("TagId");
                }
            }
        }
    }
    
    [Serializable()]
    [EdmEntityType(NamespaceName="ralvaTra.Patient.Data.PatManModel", Name="ExamAccessesView")]
    [DataContract(IsReference=true)]
    public class ExamAccessesView : EntityObject
    {
        private System.Guid _AccessCode;
        private System.DateTime _DateGranted;
        private System.Guid _UserId;
        private string _UserName;
        private global::System.Nullable<System.DateTime> _DateExpired;
        private string _ExamId;
        private string _PatientId;
        public static global::ralvaTra.Patient.Data.ExamAccessesView CreateExamAccessesView(global::System.Guid accessCode, global::System.DateTime dateGranted, global::System.Guid userId, string userName)
        {
            return new ralvaTra.Patient.Data.ExamAccessesView
            {
                AccessCode = accessCode,
                DateGranted = dateGranted,
                UserId = userId,
                UserName = userName
            };
        }
        [EdmScalarProperty(EntityKeyProperty=true, IsNullable=false)]
        [DataMember()]
        public global::System.Guid AccessCode
        {
            get
            {
                return this._AccessCode;
            }
            set
            {
                if ((this._AccessCode != value))
                {
                    this.ReportPropertyChanging("AccessCode");
                    this._AccessCode = StructuralObject.SetValidValue(value, "AccessCode");
                    this.ReportPropertyChanged("AccessCode");
                }
            }
        }
        [EdmScalarProperty(EntityKeyProperty=true, IsNullable=false)]
        [DataMember()]
        public global::System.DateTime DateGranted
        {
            get
            {
                return this._DateGranted;
            }
            set
            {
                if ((this._DateGranted != value))
                {
                    this.ReportPropertyChanging("DateGranted");
                    this._DateGranted = StructuralObject.SetValidValue(value, "DateGranted");
                    this.ReportPropertyChanged("DateGranted");
                }
            }
        }
        [EdmScalarProperty(EntityKeyProperty=true, IsNullable=false)]
        [DataMember()]
        public global::System.Guid UserId
        {
            get
            {
                return this._UserId;
            }
            set
            {
                if ((this._UserId != value))
                {
                    this.ReportPropertyChanging("UserId");
                    this._UserId = StructuralObject.SetValidValue(value, "UserId");
                    this.ReportPropertyChanged("UserId");
                }
            }
        }
        [EdmScalarProperty(EntityKeyProperty=true, IsNullable=false)]
        [DataMember()]
        public string UserName
        {
            get
            {
                return this._UserName;
            }
            set
            {
                if ((this._UserName != value))
                {
                    this.ReportPropertyChanging("UserName");
                    this._UserName = StructuralObject.SetValidValue(value, false, "UserName");
                    this.ReportPropertyChanged("UserName");
                }
            }
        }
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public global::System.Nullable<System.DateTime> DateExpired
        {
            get
            {
                return this._DateExpired;
            }
            set
            {
                this.ReportPropertyChanging("DateExpired");
                this._DateExpired = StructuralObject.SetValidValue(value, "DateExpired");
                this.ReportPropertyChanged("DateExpired");
            }
        }
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public string ExamId
        {
            get
            {
                return this._ExamId;
            }
            set
            {
                this.ReportPropertyChanging("ExamId");
                this._ExamId = StructuralObject.SetValidValue(value, true, "ExamId");
                this.ReportPropertyChanged("ExamId");
            }
        }
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public string PatientId
        {
            get
            {
                return this._PatientId;
            }
            set
            {
                this.ReportPropertyChanging("PatientId");
                this._PatientId = StructuralObject.SetValidValue(value, true, "PatientId");
                this.ReportPropertyChanged("PatientId");
            }
        }
    }
    
    [Serializable()]
    [EdmEntityType(NamespaceName="ralvaTra.Patient.Data.PatManModel", Name="ExamAcquireFlag")]
    [DataContract(IsReference=true)]
    public class ExamAcquireFlag : EntityObject
    {
        private System.Guid _ExamId;
        private int _Flags;
        public static global::ralvaTra.Patient.Data.ExamAcquireFlag CreateExamAcquireFlag(global::System.Guid examId, int flags)
        {
            return new ralvaTra.Patient.Data.ExamAcquireFlag
            {
                ExamId = examId,
                Flags = flags
            };
        }
        [EdmScalarProperty(EntityKeyProperty=true, IsNullable=false)]
        [DataMember()]
        public global::System.Guid ExamId
        {
            get
            {
                return this._ExamId;
            }
            set
            {
                if ((this._ExamId != value))
                {
                    this.ReportPropertyChanging("ExamId");
                    this._ExamId = StructuralObject.SetValidValue(value, "ExamId");
                    this.ReportPropertyChanged("ExamId");
                }
            }
        }
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public int Flags
        {
            get
            {
                return this._Flags;
            }
            set
            {
                this.ReportPropertyChanging("Flags");
                this._Flags = StructuralObject.SetValidValue(value, "Flags");
                this.ReportPropertyChanged("Flags");
            }
        }
    }

    [Serializable()]
    [EdmEntityType(NamespaceName="ralvaTra.Patient.Data.PatManModel", Name="ExamDataVerification")]
    [DataContract(IsReference=true)]
    public class ExamDataVerification : EntityObject, ISyncable
    {
        private Guid _ExamId;
        private string _Result;
        private DateTime? _LastUpdated;
        public static ExamDataVerification CreateExamDataVerification(Guid examId, String result)
        {
            return new ExamDataVerification() { ExamId = examId, Result = result };
        }

        [EdmScalarProperty(EntityKeyProperty = true, IsNullable = false)]
        [DataMember]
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
                    this.ReportPropertyChanging("ExamId");
                    this._ExamId = StructuralObject.SetValidValue(value, "ExamId");
                    this.ReportPropertyChanged("ExamId");
                }
            }
        }

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public global::System.String Result
        {
            get
            {
                return this._Result;
            }
            set
            {
                this.ReportPropertyChanging("Result");
                this._Result = StructuralObject.SetValidValue(value, false, "Result");
                this.ReportPropertyChanged("Result");
            }
        }

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public global::System.Nullable<global::System.DateTime> LastUpdated
        {
            get
            {
                return this._LastUpdated;
            }
            set
            {
                this.ReportPropertyChanging("LastUpdated");
                this._LastUpdated = StructuralObject.SetValidValue(value, "LastUpdated");
                this.ReportPropertyChanged("LastUpdated");
            }
        }
        public ExamDataVerificationInfo Info 
        {
            get { return Toolbox.Utils.Tools.DataContractDeserialize<ExamDataVerificationInfo>(Encoding.UTF8.GetBytes(Result)); } 
        }

        #region ISyncable Members

        public Guid UniqueId
        {
            get { return ExamId; }
            set { throw new NotSupportedException(); }
        }
        #endregion
    }
}
