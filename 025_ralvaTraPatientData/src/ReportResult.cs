/*
 * Extends ReportResult for two-way sync: LastUpdated maps onto LastChanged, and UniqueId exposes
 * ReportResultId read-only. External is serialized but, lacking the scalar attribute, is not a
 * model property.
 */
using System;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;

namespace ralvaTra.Patient.Data
{
    public partial class ReportResult: ITwoWaySyncable
    {
        [DataMember]
        public bool? External { get; set; }

        #region ISyncable Members

        public DateTime? LastUpdated
        {
            get { return this.LastChanged; }
            // A null assignment keeps the current LastChanged.
            set { this.LastChanged = (DateTime)(value == null ? this.LastChanged : value); }
        }

        #endregion

        #region ITwoWaySyncable Members

        public Guid UniqueId
        {
            get { return this.ReportResultId; }
            set { throw new NotSupportedException(); }
        }

        #endregion
    }
}
