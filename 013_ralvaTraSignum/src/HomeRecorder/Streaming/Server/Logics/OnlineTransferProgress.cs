/*
 * Tracks the progress of one transfer made of two parts, a FENVEZA file counted in seconds and a
 * video counted in bytes, and reports them as one fraction of bytes. The setters and AddVideoBytes
 * change the counters under one lock and then raise ProgressChanged outside it. GetProgress reads
 * the file size from disk on each call and turns the share of seconds sent into bytes before
 * adding the video bytes.
 */
using System;
using System.IO;

namespace ralvaTra.Signum.HomeRecorder.Streaming.Server.Logics
{
	/// <summary>
	/// Progress combines the share of FENVEZA seconds already sent, scaled to the FENVEZA file size, with
	/// the video bytes sent.
	/// </summary>
	internal class OnlineTransferProgress
	{
		private object mylock = new object();
		private long _totalRecordedFENVEZASeconds;
		private long _totalFENVEZASeconds;
		private long _totalVideoBytes;
		private long _transferredVideoBytes;

		internal event Action ProgressChanged;

		internal long GetTotalTransferredFENVEZASeconds()
		{
			lock (mylock)
			{
				return _totalRecordedFENVEZASeconds;
			}
		}

		internal double GetProgress(string fenvezaPath, out long transferredBytes, out long totalbytes)
		{
			transferredBytes = 0;
			totalbytes = 0;
			// The file length is read outside the lock on every call, so a file that is still
			// growing raises both the FENVEZA part and the total.
			FileInfo fi = new FileInfo(fenvezaPath);
			lock (mylock)
			{
				// Until a seconds total has been set, progress is 0 and both out values stay 0,
				// even if video bytes are already counted.
				if (_totalFENVEZASeconds == 0)
				{
					return 0;

				}
				// Example: 30 of 120 seconds sent from a 4000-byte file gives 1000 bytes; with 500
				// of 1000 video bytes, transferred is 1500 and total is 5000, so the result is
				// 0.3.
				long fenvezaTransferred = _totalFENVEZASeconds == 0 ? 0 : (long)((double)_totalRecordedFENVEZASeconds / _totalFENVEZASeconds * fi.Length);
				transferredBytes = fenvezaTransferred + _transferredVideoBytes;
				totalbytes = fi.Length + _totalVideoBytes;
				return transferredBytes / (double)totalbytes;
			}
		}

		internal long GetTotalFENVEZASeconds()
		{
			lock (mylock)
			{
				return _totalFENVEZASeconds;
			}
		}

		internal void SetTotalTransferredFENVEZA(long transferred, long totalseconds)
		{
			lock (mylock)
			{ 
				_totalRecordedFENVEZASeconds = transferred;
				_totalFENVEZASeconds = totalseconds;
			}
			ProgressChanged.Invoke();
		}

		internal long GetTransferredVideoBytes()
		{
			lock (mylock)
			{
				return _transferredVideoBytes;
			}
		}

		internal void SetTransferredVideoBytes(long value, long videoTotalBytes)
		{
			lock (mylock)
			{
				_transferredVideoBytes = value;
				_totalVideoBytes = videoTotalBytes;
			}
			ProgressChanged.Invoke();
		}

		internal void AddVideoBytes(long bytestoAdd )
		{
			lock ( mylock )
			{
				// Only the sent count grows; the video total keeps the value from the last
				// SetTransferredVideoBytes.
				_transferredVideoBytes += bytestoAdd;
			}
			ProgressChanged.Invoke();
		}

		internal long GetTotalVideoBytes()
		{
			lock ( mylock )
			{
				return _totalVideoBytes;
			}
		}

		internal double GetProgress(string p)
		{
			long transferredBytes, totalbytes;
			return GetProgress(p, out transferredBytes, out totalbytes);
		}
	}
}
