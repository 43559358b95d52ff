/*
 * A result row pairing a site Guid with a long total size.
 */
using System;

namespace ralvaTra.Patient.Data.StoredProcedures
{
    public class GetSiteStorageSizes_Result
    {
        public Guid SiteId { get; set; }
        public long TotalSizeMb { get; set; }
    }
}
