/*
 * Helpers for catch-up transfer: they total the samples in a DataRequest, cut a DataSegment into
 * consecutive single-interval requests of a fixed duration, format a request's intervals for
 * logging, and build a DataSegmentRequest for a sample-counter range. Only the logger is shared;
 * every method is static and works on its arguments alone.
 */
using log4net;
using SelraLor.Packets;
using ralvaTra.Signum.Data;
using System.Collections.Generic;
using AmplifierSetup = ralvaTra.Signum.Data.AmplifierSetup;

namespace ralvaTra.Signum.Amplifiers
{
	internal static class CatchupHelper
	{
		private static ILog _logger = LogManager.GetLogger(typeof(CatchupHelper));


		public static uint GetTotalSamplesInRequest(DataRequest request)
		{
			// Null request, null intervals or no intervals give 0; otherwise the interval sample
			// counts are summed.
			if (request == null || request.intervals == null || request.intervals.Count == 0)
				return 0;

			uint res = 0;
			foreach (var interval in request.intervals)
				res += interval.sample_count;
			return res;
		}


		public static List<DataRequest> SplitSegmentIntoRequests(DataSegment seg, AmplifierSetup amplifierSetup, int catchupChunkSizeMillisec)
		{
			var chain = new List<DataRequest>();

			ulong sc = seg.sample_counter;
			// Chunk size in samples is rate times milliseconds over 1000: at 256 Hz and 1000 ms it
			// is 256. A 600-sample segment then gives full chunks at offsets 0 and 256, since 512
			// + 256 exceeds 600, and a final chunk at offset 512 holding 88 samples.
			var chunkSizeInSamples = (uint)((double)amplifierSetup.CommonSamplingRate * (catchupChunkSizeMillisec) / (1000.0));

			// intermediate chunk
			_logger.Debug("_SplitSegmentIntoRequests - start=" + sc + ", length=" + seg.segment_length + ", chunksize=" + chunkSizeInSamples);

			for (ulong i = 0; i + chunkSizeInSamples <= seg.segment_length; i += chunkSizeInSamples)
			{
				var request1 = new DataRequest();
				request1.header.interval_count = 1;
				var i1 = new DataRequestInterval()
				{
					start_sample = sc + i,
					sample_count = chunkSizeInSamples
				};
				request1.intervals.Add(i1);

				chain.Add(request1);
			}

			// final chunk
			if ((seg.segment_length % (chunkSizeInSamples)) > 0)
			{
				var request2 = new DataRequest();
				request2.header.interval_count = 1;
				var i2 = new DataRequestInterval()
				{
					start_sample = sc + (chunkSizeInSamples) * (seg.segment_length / chunkSizeInSamples),
					sample_count = (uint)(seg.segment_length % chunkSizeInSamples)
				};
				request2.intervals.Add(i2);

				chain.Add(request2);
			}
			_logger.Debug("SplitSegmentIntoRequests - result=" + chain.Count + " chunks.");
			return chain;
		}

		public static string MakeDataRequestLogString(DataRequest request, string prefix)
		{
			string res = prefix;

			bool first = true;
			// Gives the prefix followed by intervals such as [100, len:256], [356, len:256].
			foreach (var interval in request.intervals)
			{
				if (!first)
					res += ", ";
				res += "[" + interval.start_sample + ", len:" + interval.sample_count + "]";
				first = false;
			}
			return res;
		}

		public static DataSegmentRequest MakeDataSegmentRequest(long first_sample_counter, long next_sample_counter)
		{
			var result = new DataSegmentRequest();

			// An invalid range logs an error and returns the request with its default field
			// values; otherwise the length is next minus first, so 1000 and 1500 ask for 500
			// samples starting at 1000.
			if (first_sample_counter < 0 || next_sample_counter < 1)
			{
				_logger.Error("MakeDataSegmentRequest - invalid segment info request. first_sample_counter (" + first_sample_counter + ") and next_sample_counter (" + next_sample_counter + ")");
				return result;
			}
			result.request_type = (uint)DataSegmentRequestType.DATA_SEGMENT_TYPE_INTERVAL;
			result.starting_sample_counter = (ulong)first_sample_counter;
			ulong length = (ulong)((first_sample_counter >= 0 && next_sample_counter >= 0) ? (next_sample_counter - first_sample_counter) : 0);
			result.requested_length = length;

			_logger.Debug("MakeDataSegmentRequest: first_sample_counter=" + first_sample_counter + ", next_sample_counter=" + next_sample_counter + " => DataSegmentRequest: starting_sample_counter=" + result.starting_sample_counter + ", requested_length=" + result.requested_length + ", type=" + (DataSegmentRequestType)result.request_type);

			return result;
		}
	}
}
