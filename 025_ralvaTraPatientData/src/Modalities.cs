/*
 * GUID constants for modalities; IsImportSettingsAvailable returns true for NicOne only, and false
 * for the other three and for unknown ids.
 */
using System;

namespace ralvaTra.Patient.Data
{
    public class Modalities
    {
        public static readonly Guid Acquire = new Guid("ef75ddd5-1d2f-4c99-9f5c-b0ccfc7fd7c4");
        public static readonly Guid Routine = new Guid("CD8EFA3F-6F82-4862-9F94-558E64C148F2");
        public static readonly Guid Trackit = new Guid("10adaeb4-7ad5-4907-a0fd-a02a06d11da1");
		public static readonly Guid NicOne = new Guid("10adaeb4-7ad5-4907-a0fd-a02a06d11da2");

		public static bool IsImportSettingsAvailable(Guid modalityId)
		{
			if (modalityId == NicOne)
				return true;

			return false;
		}
    }
}
