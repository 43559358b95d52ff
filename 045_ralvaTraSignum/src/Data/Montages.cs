/*
 * Fixed ids of the two predefined montages. SourceSeparation has a literal Guid, AsRecorded reuses
 * Montage.AsRecordedMontageId, and IsPredefined matches either.
 */
using System;

namespace ralvaTra.Signum.Data
{
    // WARNING, DO NOT ADD OR CHANGE THESE GUIDS!!!

    public static class Montages
    {
        public static Guid SourceSeparation
        {
            get
            {
                return new Guid("217af4af-e984-4bdb-bea7-6256f4b72d0e");
            }
        }
      
        public static Guid AsRecorded
        {
            get
            {
                return Montage.AsRecordedMontageId;
            }
        }

        public static bool IsPredefined(Guid id)
        {
            return id == SourceSeparation || id == AsRecorded;
        }
    }
}
