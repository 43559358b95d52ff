/*
 * Implements ISyncable: LastUpdated maps onto LastChanged and UniqueId returns ReportSectionId,
 * whose setter always throws NotSupportedException.
 */
using System;
using System.Data.Objects.DataClasses;

namespace ralvaTra.Patient.Data
{
    public partial class ReportSection: ISyncable
    {
        #region ISyncable Members

        public DateTime? LastUpdated
        {
            get { return this.LastChanged; }
            set
            {
                // LastChanged cannot hold null, so a null LastUpdated stores this fixed date.
                DateTime defaultDate = new DateTime(1900, 01, 01);
                this.LastChanged = value == null ? defaultDate : (DateTime)value;
            }
        }

        public Guid UniqueId
        {
            get { return this.ReportSectionId; }
            set { throw new NotSupportedException(); }
        }

        #endregion
    }
}
