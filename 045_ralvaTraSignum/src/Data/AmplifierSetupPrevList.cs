/*
 * Keeps stored copies of amplifier setups keyed by owning perspective and amplifier. AddOrReplace
 * keeps at most one entry per perspective/amplifier pair, and FindSetup looks entries up by that
 * same pair.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ralvaTra.Signum.Data
{
	public class AmplifierSetupPrevList : List<AmplifierSetup>
	{
		public void AddOrReplace(Guid perspectiveId, AmplifierSetup setup)
		{
			// Only the first match is removed, which is enough while every insert goes through
			// this method.
			AmplifierSetup existingSetup =
					this.FirstOrDefault(s => s.OwnerPerspectiveId == perspectiveId && s.AmplifierId == setup.AmplifierId);
			if (existingSetup != null)
				Remove(existingSetup);
			
			// The list stores the clone returned by setup.Clone(), never the caller's object. The
			// clone's owner is then set to the given perspective, whatever owner the source
			// carried.
			AmplifierSetup newSetup = (AmplifierSetup)setup.Clone();
			newSetup.OwnerPerspectiveId = perspectiveId;
			
			Add(newSetup);
		}

		public AmplifierSetup FindSetup(Guid perspectiveId, Guid amplifierId)
		{
			return this.FirstOrDefault(s => s.OwnerPerspectiveId == perspectiveId && s.AmplifierId == amplifierId);
		}
	}
}
