using System.Linq;
using log4net;
using ralvaTra.Signum.Data;

namespace ralvaTra.Signum.FileFormats.Signum
{
	/// <summary>
	/// Checks on the segments read from an exam file.
	/// </summary>
	internal static class SegmentsExtensions
	{
		private static readonly ILog _logger = LogManager.GetLogger(typeof(SegmentsExtensions));

		/// <summary>
		/// Segments in start order; a segment that ends before it starts is cut to zero length
		/// and logged with the file it came from.
		/// </summary>
		internal static Segments CorrectSegments(this Segments segments, string filePath)
		{
			var corrected = new Segments(segments.OrderBy(s => s.StartTime), false);
			foreach (var segment in corrected.Where(s => s.EndTime < s.StartTime))
			{
				_logger.Warn("Segment starting " + segment.StartTime.ToString("o") + " ends before it starts in " + filePath);
				segment.EndTime = segment.StartTime;
			}
			return corrected;
		}

		/// <summary>
		/// Moves the end of a segment that a merged neighbour continues.
		/// </summary>
		internal static void SetCorrectedEndTime(this Segment segment, System.DateTime endTime)
		{
			segment.EndTime = endTime;
		}

		/// <summary>
		/// Lengthens the segment by data just appended to it.
		/// </summary>
		internal static void Increment(this Segment segment, System.TimeSpan duration)
		{
			segment.EndTime = segment.EndTime.Add(duration);
		}

		/// <summary>
		/// True when segment shares time with any of the segments (touching ends don't count).
		/// </summary>
		internal static bool OverLaps(this Segments segments, Segment segment)
		{
			return segments.Any(s => s.StartTime < segment.EndTime && segment.StartTime < s.EndTime);
		}

		/// <summary>
		/// Zero and all bits set mark a segment written without a sample counter.
		/// </summary>
		internal static bool IsFirstSampleCounterValid(this Segment segment)
		{
			return segment.FirstSampleCounter != 0 && segment.FirstSampleCounter != ulong.MaxValue;
		}
	}
}
