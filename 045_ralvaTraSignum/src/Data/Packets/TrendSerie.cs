/*
 * Trend series store float samples and read or write a fixed-size marshalled header and a data
 * block. The data block holds the UTF-8 name followed by the raw sample bytes. SetHeader must run
 * before SetData, because SetData takes its lengths from the header. Padding adds zero samples at
 * either end or trims them, working in seconds.
 */
using System;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.Extensions;
using Toolbox.PellaNix;

namespace ralvaTra.Signum.Data.Packets
{
	public class TrendSerie : ATimeSerie2<TimeSerieHeader, float>
	{
		public System.Collections.Generic.List<float> GetRange(int start, int samples)
		{
			return this._samples.GetRange(start, samples);
		}

		public override object Clone()
		{
			var clone = new TrendSerie();
			clone.Name = this.Name;
			clone.Index = this.Index;
			clone.SeriesDescriptionId = this.SeriesDescriptionId;
			clone.SamplingRate = SamplingRate;
			clone.Duration = Duration;
			clone.Alloc(Count);
			clone.Samples = Samples;

			return clone;
		}

		public override int SetData(byte[] serialized, int dataStart)
		{
			if (serialized == null)
			{
				throw new ArgumentNullException("serialized");
			}
			// The cast to long keeps the bounds sum from overflowing int. The data size must be a
			// whole number of samples.
			if (dataStart < 0 || _header.StringLength < 0 || _header.DataSize < 0 ||
				_header.DataSize % TrendSerie.SampleSize != 0 ||
				(long)dataStart + _header.StringLength + _header.DataSize > serialized.Length)
			{
				throw new ArgumentException("Serie header does not match serialized data", "serialized");
			}

			var sampleCount = _header.DataSize / TrendSerie.SampleSize;

			this._name = System.Text.Encoding.UTF8.GetString(serialized, dataStart, _header.StringLength);
			dataStart += _header.StringLength;

			this._Alloc(sampleCount);
			_samples.Clear();
			var data = new float[sampleCount];
			Buffer.BlockCopy(serialized, dataStart, data, 0, _header.DataSize);
			_samples.AddRange(data);

			// Returns the bytes consumed so the caller can move on to the next series.
			return _header.StringLength + _header.DataSize;
		}

		public override int SetHeader(byte[] serialized, int headerStart)
		{
			if (serialized == null)
			{
				throw new ArgumentNullException("serialized");
			}
			if (headerStart < 0 || (long)headerStart + System.Runtime.InteropServices.Marshal.SizeOf(typeof(TimeSerieHeader)) > serialized.Length)
			{
				throw new ArgumentOutOfRangeException("headerStart");
			}
			this._header = HeaderMarshal.Read<TimeSerieHeader>(serialized, headerStart);
			// Returns the header size so the caller can advance its offset.
			return System.Runtime.InteropServices.Marshal.SizeOf(typeof(TimeSerieHeader));
		}

		public override int GetHeader(byte[] serialized, int headerStart)
		{
			// Both lengths are recomputed from the current content before the header is written.
			// The name length must fit in a short.
			_header.DataSize = this.Count * TrendSerie.SampleSize;
			_header.StringLength = (short) System.Text.Encoding.UTF8.GetByteCount(_name);

			return HeaderMarshal.Write(_header, serialized, headerStart);
		}
		public virtual void Pad(double frontSecs, double backSecs)
		{
			// Seconds are converted to samples by rounding half away from zero. Example: 0.25 s at
			// 10 Hz gives 2.5 + 0.5, which is 3 samples. A negative value trims samples.
			var frontPad = (int) (Math.Sign(frontSecs)*(Math.Abs(frontSecs)*(double)this.SamplingRate + 0.5));
			var backPad = (int)(Math.Sign(backSecs)*(Math.Abs(backSecs)*(double)this.SamplingRate + 0.5));

			var newSizeSamples = _header.Count + frontPad + backPad;

			// If trimming would leave fewer than zero samples, the count is set to 0 and the
			// sample array is left unchanged.
			if (newSizeSamples < 0)
			{
				this._header.Count = 0;
				return;
			}

			if (frontPad == 0 && backPad == 0)
			{
				return;
			}

			// get new array
			var newSamples = new float[newSizeSamples];

			// copy old array
			// prepare copy boundaries
			var copyFrom = Math.Min(Samples.Length, Math.Max(0, -frontPad));
			// copyFrom counts the leading samples that are dropped, and copyTo is the number of
			// zeros inserted at the front.
			var copyTo = Math.Max(0, frontPad);

			var sizeInSamples = _header.Count + Math.Min(0, backPad);
			if (sizeInSamples > copyFrom)
			{
				// The offsets are scaled by 4 bytes per float. Example: count 10, front -3, back 2
				// gives 9 slots, and samples 3 to 9 go to 0 to 6, followed by two zeros.
				Buffer.BlockCopy(Samples, copyFrom*4, newSamples, copyTo*4, (sizeInSamples - copyFrom)*4);
			}

			// handle overlaps
			if (copyFrom > 0 && copyFrom < this.Samples.Length)
			{
				_header.FirstX = 0.0;
				// After a front trim, FirstY keeps the last dropped sample, which is the value
				// just before the new start.
				_header.FirstY = this[copyFrom - 1];
			}
			else
			{
				_header.FirstX = 0.0;
				_header.FirstY = 0.0;
			}

			// assign array
			Samples = newSamples;
			_header.Count = Samples.Length;
		}
	}
}
