using System;
using System.Collections.Generic;
using System.Linq;
using Toolbox.Utils;
using Toolbox.Utils.Interfaces;
using Toolbox.Utils.ExtensionMethods;

namespace ralvaTra.Patient.Data
{
	public static class PruneInfoExtensions
	{
		/// <summary>
		/// Convert pruneInfo.<see cref="PruneInfo2"/> to a instance of pruneInfo.<see cref="PruneInfo3"/>.
		/// </summary>
		/// <param name="dateTimeRange">The pruneInfo</param>
		/// <returns></returns>
		public static PruneInfo3 ToPruneInfo3(this IRange<DateTime> dateTimeRange)
		{
			if (dateTimeRange == null)
				throw new ArgumentNullException(nameof(dateTimeRange));

			// Is it already the correct type -> Pass it on.
			var pruneInfo3 = dateTimeRange as PruneInfo3;
			if (pruneInfo3 != null) return pruneInfo3;

			var pruneInfo2 = dateTimeRange as PruneInfo2;
			// A PruneInfo2 is converted by the PruneInfo3 constructor; any other range gets the
			// defaults of keeping FENVEZA, video and both video streams.
			if (pruneInfo2 != null) return new PruneInfo3(pruneInfo2);

			return new PruneInfo3(dateTimeRange.Start, dateTimeRange.End, PruneTypes.KeepFENVEZAAndVideo,
				PruneVideoTypes.KeepVideoBoth);
		}

		/// <summary>
		/// Convert <see cref="IRange{T}"/> to a instance of <see cref="IPruneInfo"/>.
		/// </summary>
		/// <param name="dateTimeRange">The pruneInfo</param>
		/// <returns></returns>
		public static IPruneInfo ToPruneInfo(this IRange<DateTime> dateTimeRange)
		{
			if (dateTimeRange == null)
				throw new ArgumentNullException(nameof(dateTimeRange));

			// Is it already the correct type -> Pass it on.
			return dateTimeRange as IPruneInfo ?? ToPruneInfo3(dateTimeRange);
		}

		/// <summary>
		/// Convert <see cref="IRange{T}"/> to a instance of <see cref="IPruneInfo"/>.
		/// </summary>
		/// <param name="segments">A list of IRange concrete type</param>
		/// <returns>A list of IPruneInfo</returns>
		public static IEnumerable<IPruneInfo> ToPruneInfos(this IEnumerable<IRange<DateTime>> segments)
		{
			if (segments == null)
				throw new ArgumentNullException(nameof(segments));

			// This is lazy, so a null element only throws once the result is enumerated.
			return segments.Select(ToPruneInfo);
		}
		
		/// <summary>
		/// Return only PruneInfo ranges existing in both lists.
		/// i.e. pruneInfo.Start = Max(range.Start, pruneInfo.Start)
		/// pruneInfo.End = Min(range.End, pruneInfo.End)
		/// </summary>
		public static IEnumerable<IPruneInfo> Intersect(this IEnumerable<IRange<DateTime>> segments, IEnumerable<IPruneInfo> pruneInfos)
		{
			if (segments == null)
				throw new ArgumentNullException(nameof(segments));
			if (pruneInfos == null)
				throw new ArgumentNullException(nameof(pruneInfos));

			IPruneInfo[] list = pruneInfos as IPruneInfo[] ?? pruneInfos.ToArray();

			// An empty pruneInfos list returns early with an empty array.
			if (!list.Any())
				return new IPruneInfo[0];

			// Each result takes its prune settings from the Right side of the intersection, so
			// those come from pruneInfos and not from segments.
			return RangeExtensions.Intersect<DateTime>(segments, list).Select(i => 
				new PruneInfo3(i.Start, i.End, ((IPruneInfo) i.Right).PruneType, ((IPruneInfo) i.Right).PruneVideoType.GetValueOrDefault()));
		}

		/// <summary>
		/// Merge these pruneinfos.
		/// </summary>
		/// <param name="pruneInfos"></param>
		/// <param name="canMerge"></param>
		/// <returns></returns>
		public static IEnumerable<IPruneInfo> Merge(this IEnumerable<IPruneInfo> pruneInfos, Func<IPruneInfo, IPruneInfo, bool> canMerge = null)
		{
			// A given canMerge replaces CanMerge; the ranges it is given are cast to IPruneInfo,
			// so every input must implement it.
			return RangeExtensions.Merge<DateTime>(pruneInfos, (x, y) => canMerge?.Invoke((IPruneInfo) x, (IPruneInfo) y) ?? CanMerge((IPruneInfo) x, (IPruneInfo) y)).Cast<IPruneInfo>();
		}
		/// <summary>
		/// HasValue is compared too, so a null PruneVideoType never merges with an explicit one,
		/// even when the default values match.
		/// </summary>
		public static bool CanMerge(this IPruneInfo x, IPruneInfo y)
		{
		    return x.PruneType == y.PruneType &&
		           x.PruneVideoType.GetValueOrDefault() == y.PruneVideoType.GetValueOrDefault() &&
		           x.PruneVideoType.HasValue == y.PruneVideoType.HasValue;
		}

		/// <summary>
		/// Splits pruneInfos into single segments from timestamps of all pruneinfos.
		/// For instance if there exist pruneinfos with boundaries of { 0-5, 2-4, 3-7} sec then
		/// all timestamps are 0, 2, 3, 4, 5, 7, that will split the pruned segments into
		/// the 0-2, 2-3, 3-4, 4-5 and 5-7. And a pruneinfo that are intersecting these boundaries
		/// and are for instance prunning only FENVEZA will after split of the segments prune both FENVEZA and Video in the intersections.
		/// Split and merge merges those segments back into 0-5 sec prune both FENVEZA and Video.
		/// </summary>
		/// <param name="pruneInfos"></param>
		/// <returns></returns>
		public static IEnumerable<IPruneInfo> SplitMerge(this IEnumerable<IPruneInfo> pruneInfos)
		{
			// Split cuts at every boundary; Merge then joins neighbours whose settings are equal
			// under CanMerge.
			return pruneInfos.Split().Merge(null);
		}

		/// <summary>
		/// Splits pruneInfos into single segments from timestamps of all pruneinfos.
		/// For instance if there exist pruneinfos with boundaries of { 0-5, 2-4, 3-7} sec then
		/// all timestamps are 0, 2, 3, 4, 5, 7, that will split the pruned segments into
		/// the 0-2, 2-3, 3-4, 4-5 and 5-7. And a pruneinfo that are intersecting these boundaries
		/// and are for instance prunning only FENVEZA will after split of the segments prune both FENVEZA and Video in the intersections.
		/// </summary>
		/// <param name="pruneInfos"></param>
		/// <returns></returns>
		public static IEnumerable<IPruneInfo> Split(this IEnumerable<IPruneInfo> pruneInfos)
		{
			// Each chunk of overlapping pruneinfos is split on its own, so gaps between chunks
			// never produce segments.
			foreach (var overlapping in pruneInfos.GetOverlappingChunks())
			{
			    // Union drops duplicate timestamps, so equal boundaries yield no zero-length
			    // segment. Example: {0-5, 2-4, 3-7} gives 0, 2, 3, 4, 5, 7.
			    Queue<DateTime> orderedTimeStamps =
					new Queue<DateTime>(overlapping.Select(p => p.Start)
							.Union(overlapping.Select(p => p.End))
							.OrderBy(timestamp => timestamp));

				// A chunk needs at least two distinct timestamps; if every range in it has Start
				// equal to End, the second Dequeue throws.
				DateTime next = orderedTimeStamps.Dequeue();

	            do
				{
					DateTime current = next;
					next = orderedTimeStamps.Dequeue();
					// The lambda below captures tmp, a fresh copy made on each pass, so it keeps
					// this segment's end even though next changes before the query is enumerated.
					DateTime tmp = next;

					var affectingPruneInfos = overlapping.Where(p => Range.Overlap(p, new DateTimeRange(current, tmp)))
                                                         .Cast<IPruneInfo>();

					// Each emitted segment takes the most keeping settings of every pruneinfo
					// overlapping it, as merged below.
					yield return _CreateMergedPruneInfo(current, next, affectingPruneInfos);

				} while (orderedTimeStamps.Count > 0);
			}
		}

		private static IPruneInfo _CreateMergedPruneInfo(DateTime start, DateTime end, IEnumerable<IPruneInfo> pruneInfosToMerge)
		{
            var mergeIt = pruneInfosToMerge as IPruneInfo[] ?? pruneInfosToMerge.ToArray();
            var pruneTypes = _MergePruneTypes(mergeIt);
            var pruneVideoTypes = _MergePruneVideoTypes(mergeIt);

			// Only the end is rounded, and only when it has milliseconds; start is left as it is.
			if (end.Millisecond > 0)
			{
				end = end.RoundToSecond();
			}

			return new PruneInfo3(start, end, pruneTypes, pruneVideoTypes);
		}

		private static PruneVideoTypes _MergePruneVideoTypes(IEnumerable<IPruneInfo> pruneInfosToMerge)
		{
		    PruneVideoTypes pruneVideoTypesRv;

			var mergeIt = pruneInfosToMerge as IPruneInfo[] ?? pruneInfosToMerge.ToArray();
			// With no inputs, or when every input keeps both videos (null counts as both), the
			// result keeps both.
			if (!mergeIt.Any() || (mergeIt.All(p => p.PruneVideoType.GetValueOrDefault(PruneVideoTypes.KeepVideoBoth) == PruneVideoTypes.KeepVideoBoth)))
			{
				pruneVideoTypesRv = PruneVideoTypes.KeepVideoBoth;
			}
			else
			{
				// Otherwise the result keeps each video stream that at least one input keeps.
				VideoStreamFlags videoStreamFlags = VideoStreamFlags.KeepNoVideo;

				if (mergeIt.Any(p => PruneTypesConvert.ToVideoStreamFlags(p.PruneVideoType).HasFlag(VideoStreamFlags.KeepVideo1)))
				{
					videoStreamFlags |= VideoStreamFlags.KeepVideo1;
				}

				if (mergeIt.Any(p => PruneTypesConvert.ToVideoStreamFlags(p.PruneVideoType).HasFlag(VideoStreamFlags.KeepVideo2)))
				{
					videoStreamFlags |= VideoStreamFlags.KeepVideo2;
				}

				pruneVideoTypesRv = PruneTypesConvert.ToPruneVideoTypes(videoStreamFlags);
			}

			return pruneVideoTypesRv;
		}

		private static PruneTypes _MergePruneTypes(IEnumerable<IPruneInfo> pruneInfosToMerge)
		{
			// Keeping FENVEZA and video wins if any input has it; otherwise, including empty input,
			// the result is FENVEZA only.
			if (pruneInfosToMerge.Any(p => p.PruneType == PruneTypes.KeepFENVEZAAndVideo))
			{
				return PruneTypes.KeepFENVEZAAndVideo;
			}

			return PruneTypes.KeepFENVEZAOnly;
		}
	}
}
