/*
 * Packs an updated perspective, the flags for which of its properties changed and any montage
 * changes into event data; the constructor sets all three, and private setters keep them read-only
 * to other code.
 */
using System;

namespace ralvaTra.Signum.ViewModels.Logics {
	/// <summary>
	/// Class for encapsulating changes in a <see cref="MostRecentPerspective"/> object
	/// </summary>
	public class PerspectiveUpdatedEventArgs : EventArgs {

		public ralvaTra.Signum.Data.Perspective UpdatedPerspective {
			get;
			private set;
		}

		public PerspectiveChangedProperties Changed {
			get;
			private set;
		}

		public ralvaTra.Signum.Data.MontageChanges MontageChanges {
			get;
			private set;
		}

		/// <summary>
		/// Each argument is stored as passed, without checks, so a null argument reaches handlers
		/// as null.
		/// </summary>
		public PerspectiveUpdatedEventArgs(ralvaTra.Signum.Data.Perspective perspective, PerspectiveChangedProperties changed, ralvaTra.Signum.Data.MontageChanges montageChange) {
			UpdatedPerspective = perspective;
			Changed = changed;
			MontageChanges = montageChange;
		}

	}
}
