/*
 * Defines the Entity Framework entity AnalysisSession of the PatManModel, identified by the single
 * Guid AnalysisSessionId and linked to an exam only through the scalar ExamId value.
 * CreateAnalysisSession assigns all eight scalar properties, since none of them is declared
 * nullable, and returns a detached instance. Each setter wraps its field write in
 * ReportPropertyChanging and ReportPropertyChanged so change tracking and property-change
 * listeners observe it; only the key setter skips that pair when the new value equals the current
 * one. The DataContract with IsReference set lets the data contract serializer keep an instance
 * referenced twice in a graph as one object.
 */
using System;
using System.Data.EntityClient;
using System.Data.Objects;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace ralvaTra.Patient.Data
{
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [DataContract(IsReference=true)]
    [EdmEntityTypeAttribute(NamespaceName="ralvaTra.Patient.Data.PatManModel", Name="AnalysisSession")]
    [Serializable()]
    public class AnalysisSession : EntityObject
    {
        #region Factory Method
    
        /// <summary>
        /// Create a new AnalysisSession object.
        /// </summary>
        /// <param name="analysisSessionId">Initial value of the AnalysisSessionId property.</param>
        /// <param name="type">Initial value of the Type property.</param>
        /// <param name="name">Initial value of the Name property.</param>
        /// <param name="examId">Initial value of the ExamId property.</param>
        /// <param name="createdBy">Initial value of the CreatedBy property.</param>
        /// <param name="createdDate">Initial value of the CreatedDate property.</param>
        /// <param name="deleted">Initial value of the Deleted property.</param>
        /// <param name="shortName">Initial value of the ShortName property.</param>
        public static AnalysisSession CreateAnalysisSession(global::System.Guid analysisSessionId, int type, global::System.String name, global::System.Guid examId, global::System.Guid createdBy, global::System.DateTime createdDate, bool deleted, global::System.String shortName)
        {
            // Every property of this type is non-nullable, so the factory takes a value for each
            // one; Name and ShortName pass false to SetValidValue in their setters, so null
            // arguments for them are rejected rather than stored.
            AnalysisSession analysisSession = new AnalysisSession();
            // Example: with Guid.Empty as the argument the key setter sees no change from the
            // field's default and sends no notification; any other Guid runs the full setter.
            analysisSession.AnalysisSessionId = analysisSessionId;
            analysisSession.Type = type;
            analysisSession.Name = name;
            analysisSession.ExamId = examId;
            analysisSession.CreatedBy = createdBy;
            analysisSession.CreatedDate = createdDate;
            // Deleted is a plain required flag on this type and not part of the key, so changing
            // it later is an ordinary tracked edit that leaves the entity's identity unchanged.
            analysisSession.Deleted = deleted;
            analysisSession.ShortName = shortName;
            return analysisSession;
        }

        #endregion
        #region Primitive Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid AnalysisSessionId
        {
            get
            {
                return this._AnalysisSessionId;
            }
            set
            {
                // The key is compared before reporting, so reassigning the same Guid is silent and
                // only an actual change of identity reaches the change tracker.
                if (this._AnalysisSessionId != value)
                {
                    this.ReportPropertyChanging("AnalysisSessionId");
                    this._AnalysisSessionId = StructuralObject.SetValidValue(value, "AnalysisSessionId");
                    this.ReportPropertyChanged("AnalysisSessionId");
                }
            }
        }
        private global::System.Guid _AnalysisSessionId;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public int Type
        {
            get
            {
                return this._Type;
            }
            set
            {
                // No equality guard here: assigning Type its current value still fires both
                // notifications, with Changing before the write and Changed after it.
                this.ReportPropertyChanging("Type");
                this._Type = StructuralObject.SetValidValue(value, "Type");
                this.ReportPropertyChanged("Type");
            }
        }
        private int _Type;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String Name
        {
            get
            {
                return this._Name;
            }
            set
            {
                this.ReportPropertyChanging("Name");
                // The false argument declares Name non-nullable, so SetValidValue refuses a null
                // value instead of storing it.
                this._Name = StructuralObject.SetValidValue(value, false, "Name");
                this.ReportPropertyChanged("Name");
            }
        }
        private global::System.String _Name;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid ExamId
        {
            get
            {
                return this._ExamId;
            }
            set
            {
                this.ReportPropertyChanging("ExamId");
                // This class declares no navigation property, so changing ExamId updates only this
                // scalar value; no related object is loaded or kept in step by the setter.
                this._ExamId = StructuralObject.SetValidValue(value, "ExamId");
                this.ReportPropertyChanged("ExamId");
            }
        }
        private global::System.Guid _ExamId;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid CreatedBy
        {
            get
            {
                return this._CreatedBy;
            }
            set
            {
                this.ReportPropertyChanging("CreatedBy");
                // CreatedBy holds a Guid rather than a name, and the setter does not check it
                // against any other entity.
                this._CreatedBy = StructuralObject.SetValidValue(value, "CreatedBy");
                this.ReportPropertyChanged("CreatedBy");
            }
        }
        private global::System.Guid _CreatedBy;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.DateTime CreatedDate
        {
            get
            {
                return this._CreatedDate;
            }
            set
            {
                this.ReportPropertyChanging("CreatedDate");
                // The DateTime is passed straight to SetValidValue; the setter itself does not
                // convert its Kind or time zone.
                this._CreatedDate = StructuralObject.SetValidValue(value, "CreatedDate");
                this.ReportPropertyChanged("CreatedDate");
            }
        }
        private global::System.DateTime _CreatedDate;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public bool Deleted
        {
            get
            {
                return this._Deleted;
            }
            set
            {
                this.ReportPropertyChanging("Deleted");
                this._Deleted = StructuralObject.SetValidValue(value, "Deleted");
                this.ReportPropertyChanged("Deleted");
            }
        }
        private bool _Deleted;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String ShortName
        {
            get
            {
                return this._ShortName;
            }
            set
            {
                this.ReportPropertyChanging("ShortName");
                // Like Name, ShortName passes false, so a null short name is refused; the setter
                // applies no length or format check of its own.
                this._ShortName = StructuralObject.SetValidValue(value, false, "ShortName");
                this.ReportPropertyChanged("ShortName");
            }
        }
        private global::System.String _ShortName;

        #endregion
    
    
    }
}
