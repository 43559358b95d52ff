using System;
using System.IO;

namespace ralvaTra.Signum.HomeRecorder.Streaming.Server.Logics
{
	/// <summary>
	/// Estimates combined progress of FENVEZA, measured in seconds, and video, measured in bytes.
	/// ProgressChanged must have a subscriber, because the setters call it without a null check.
	/// </summary>
	class OnlineTransferProgress {
		long _totalRecordedFENVEZASeconds = 0;
        long _totalFENVEZASeconds = 0;
        long _totalVideoBytes;
        long _transferredVideoBytes;
        object mylock = new object();

		internal event Action ProgressChanged;
		
        internal long GetTotalTransferredFENVEZASeconds()
        {
			lock(mylock)
	            return _totalRecordedFENVEZASeconds;
        }

		internal double GetProgress(string fenvezaPath, out long transferredBytes, out long totalbytes)
		{
			transferredBytes = 0;
			totalbytes = 0;
			var fi = new FileInfo(fenvezaPath);
			lock(mylock)
			{
				if(_totalFENVEZASeconds == 0)
					return 0;
				// FENVEZA bytes are estimated from the share of seconds done, e.g. 30 of 120 seconds
				// in a 1000 byte file gives 250 bytes.
				var fenvezaBytes = _totalFENVEZASeconds == 0 ? 0 : (long)((double)_totalRecordedFENVEZASeconds / (double)_totalFENVEZASeconds * (double)fi.Length);
				transferredBytes = fenvezaBytes + _transferredVideoBytes;
				totalbytes = fi.Length + _totalVideoBytes;
				// With 250 FENVEZA bytes and 50 of 200 video bytes, progress is 300 / 1200 = 0.25.
				return (double)transferredBytes / (double)totalbytes;
			}
		}

		internal long GetTotalFENVEZASeconds()
        {
			lock(mylock)
			{
	            return _totalFENVEZASeconds;
			}
        }

		internal void SetTotalTransferredFENVEZA(long transferred, long totalseconds)
		{
			lock(mylock)
			{
				_totalRecordedFENVEZASeconds = transferred;
				_totalFENVEZASeconds = totalseconds;
			}
			ProgressChanged();
		}

		internal long GetTransferredVideoBytes()
		{
			lock(mylock)
			{
				return _transferredVideoBytes;
			}
		}

		internal void SetTransferredVideoBytes(long value, long videoTotalBytes)
		{
			lock(mylock)
			{
				_transferredVideoBytes = value;
				_totalVideoBytes = videoTotalBytes;
			}
			ProgressChanged();
		}

		internal void AddVideoBytes(long bytestoAdd)
		{
			lock(mylock)
			{
				_transferredVideoBytes += bytestoAdd;
			}
			ProgressChanged();
		}
		
		internal long GetTotalVideoBytes()
		{
			lock(mylock)
			{
				return _totalVideoBytes;
			}
		}

		internal double GetProgress(string p)
		{
			long totalBytes;
			long transferredBytes;
			return this.GetProgress(p, out transferredBytes, out totalBytes);
		}
	}

}
