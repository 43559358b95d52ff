/*
 * Plain settable record of a bed's id, name and default exam type id.
 */
using System;

namespace CentrumAPI
{
    public class BedData
    {
        public Guid BedId { get; set; }
        public string BedName { get; set; }
        public Guid DefaultExamTypeId { get; set; }
    }
}
