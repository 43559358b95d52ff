/*
 * A Segments collection that also keeps a typed list of its PruneSegment items and enumerates them
 * as prune infos. The constructors and the deserialization hook fill both lists.
 */
using ralvaTra.Patient.Data;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace ralvaTra.Signum.Data
{
    [DataContract]
    public class PruneSegments : Segments, IEnumerable<IPruneInfo>
    {
        /// <summary>
        /// A list separate from the base _elements, so later changes made through the base
        /// collection do not reach it.
        /// </summary>
        private List<PruneSegment> _allSegments;

        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            // Constructors do not run on data-contract deserialization, so the typed list is
            // rebuilt here from whatever PruneSegments the base list holds.
            _allSegments = _elements?.OfType<PruneSegment>().ToList() ?? new List<PruneSegment>();
        }

        public PruneSegments(IEnumerable<PruneSegment> segments)
        {
            _allSegments = segments.ToList();
            _elements = new List<Segment>(_allSegments);
        }

        public PruneSegments()
        {
            _allSegments = new List<PruneSegment>();

        }

        public IEnumerable<IPruneInfo> AsPruneInfos()
        {
            return _allSegments;
        }

        public Segments GetAllSegments()
        {
            return new Segments(_allSegments, false);
        }

        /// <summary>
        /// Hides the base enumerator, so it is used only through a PruneSegments or
        /// IEnumerable&lt;IPruneInfo&gt; reference. Cast throws if _elements holds a plain Segment.
        /// </summary>
        public new IEnumerator<IPruneInfo> GetEnumerator()
        {
            return _elements.Cast<PruneSegment>().GetEnumerator();
        }
    }
}
