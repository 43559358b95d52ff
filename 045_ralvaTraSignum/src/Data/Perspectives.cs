/*
 * Three fixed perspective ids, with IsPredefined testing whether an id equals any of them.
 */
using System;

namespace ralvaTra.Signum.Data {
	public static class Perspectives {

		public static Guid DefaultReaderPerspective {
			get {
				// Each read parses a fresh Guid, but as a value type it still compares equal by
				// value.
				return new Guid("2a803dca-547c-4889-8327-bc61d042c1bc");
			}
		}

		public static Guid DefaultPSGPerspective {
			get {
				return new Guid("ce1b4260-ac5f-476f-9c30-dbbf86d2d10a");
			}
		}

		public static Guid DefaultAcquirePerspective {
			get {
				return new Guid("be03888d-22c7-4cbf-b6d5-fd183e5cdf66");
			}
		}

		public static bool IsPredefined(Guid id) {
			return id == DefaultReaderPerspective ||
				id == DefaultPSGPerspective ||
				id == DefaultAcquirePerspective;
		}
	}
}
