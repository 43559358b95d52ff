/*
 * Defines a PatManModel entity keyed by a Guid that records a ReportResultId, a UserId and a Date,
 * all non-nullable. The two Guids are plain scalars, since no navigation properties are declared
 * here. No related entity can be reached from this class. The factory fills all four through the
 * property setters, and each setter reports its change to the tracker inherited from EntityObject.
 */
using System;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace ralvaTra.Patient.Data
{
    [EdmEntityTypeAttribute(NamespaceName="ralvaTra.Patient.Data.PatManModel", Name="ReportHistory")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public class ReportHistory : EntityObject
    {
        /// <summary>
        /// Create a new ReportHistory object.
        /// </summary>
        /// <param name="reportHistoryId">Initial value of the ReportHistoryId property.</param>
        /// <param name="reportResultId">Initial value of the ReportResultId property.</param>
        /// <param name="userId">Initial value of the UserId property.</param>
        /// <param name="date">Initial value of the Date property.</param>
        public static ReportHistory CreateReportHistory(global::System.Guid reportHistoryId, global::System.Guid reportResultId, global::System.Guid userId, global::System.DateTime date)
        {
            // Every parameter is a value type, so nothing passed here can be null and
            // SetValidValue has nothing to reject.
            return new ReportHistory {ReportHistoryId = reportHistoryId, ReportResultId = reportResultId, UserId = userId, Date = date};
        }
        #region Primitive Properties
        
        private global::System.Guid _ReportHistoryId;
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid ReportHistoryId
        {
            get
            {
                return _ReportHistoryId;
            }
            set
            {
                // The key alone is compared before notifying, so assigning an equal id raises no
                // events. The other setters report even unchanged values.
                if (_ReportHistoryId != value)
                {
                    ReportPropertyChanging("ReportHistoryId");
                    _ReportHistoryId = StructuralObject.SetValidValue(value, "ReportHistoryId");
                    ReportPropertyChanged("ReportHistoryId");
                }
            }
        }
        
        private global::System.Guid _ReportResultId;
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid ReportResultId
        {
            get
            {
                return _ReportResultId;
            }
            set
            {
                ReportPropertyChanging("ReportResultId");
                // Only the id is held. With no navigation property, setting it neither loads nor
                // checks a matching result entity.
                _ReportResultId = StructuralObject.SetValidValue(value, "ReportResultId");
                ReportPropertyChanged("ReportResultId");
            }
        }
        
        private global::System.Guid _UserId;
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
        
        private global::System.DateTime _Date;
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.DateTime Date
        {
            get
            {
                return _Date;
            }
            set
            {
                // DateTime passes through SetValidValue without a range check, so Date keeps
                // whatever value and Kind the caller supplied.
                ReportPropertyChanging("Date");
                _Date = StructuralObject.SetValidValue(value, "Date");
                ReportPropertyChanged("Date");
            }
        }

        #endregion

    }
}
