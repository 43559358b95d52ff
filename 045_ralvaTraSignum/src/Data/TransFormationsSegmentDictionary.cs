using System.Collections.Concurrent;
using System.Collections.Generic;
using ralvaTra.Signum.Data.Packets;

namespace ralvaTra.Signum.Data
{
	/// <summary>
	/// Holds the transformations (TF) per segment id.
	/// </summary>
	public class TransFormationsSegmentDictionary : ConcurrentDictionary<string, List<FloatSerie>>
	{
		//Does nothing but it is useful to have a "typedef" for this Collection type.
	}
}
