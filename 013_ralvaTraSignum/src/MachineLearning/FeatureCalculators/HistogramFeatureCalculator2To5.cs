/*
 * Turns one data packet into a feature vector of wave histograms. Each calculator band-pass
 * filters named channels and hands the filtered samples, the sampling rate and a
 * HistogramContainer to the base class's _CountWaves. It then reads the containers' per-pocket
 * totals in a fixed order, so a feature's index follows pocket and container order.
 * HistogramFeatureCalculator4 and HistogramFeatureCalculator2 also append the cosine similarity of
 * the two filtered eye channels, moved into [0, 1]. Pocket totals are cleared only by _ResetHisto.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ralvaTra.Signum.Data.Packets;
using ralvaTra.Signum.Server.Processors;
using Toolbox.PellaNix;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.MachineLearning.Logics;

namespace ralvaTra.Signum.MachineLearning.FeatureCalculators
{
	/// <summary>
	/// Yields 23 values: 16 durations of C3-M2 filtered 0.2-8, 4 of O1-M2 filtered 5-15, one each
	/// of C3-M2 filtered 10-35 and 2-35, then the eye similarity.
	/// </summary>
	public class HistogramFeatureCalculator4 : AHistogramFeatureCalculatorBase 
	{
		HistogramContainer _histo1, _histo2, _histo3, _histo4;


		public override Guid FeatureCalculatorId
		{
			get { return Data.FeatureCalculators.SleepFeature5; }
		}

		protected override void _CreateHisto()
		{
			// Unscaled (false), so Feature returns raw summed durations.
			_histo1 = new HistogramContainer(false);
			_histo2 = new HistogramContainer(false);
			_histo3 = new HistogramContainer(false);
			_histo4 = new HistogramContainer(false);

			// Example: (20, 50, 0.3, 1) takes amplitudes from 20 to below 50 and durations from
			// 1/1 = 1 to below 1/0.3 ≈ 3.33.
			_histo1.AddPocketFreq(20, 50, 0.3, 1);
			_histo1.AddPocketFreq(70, 160, 0.3, 1);
			_histo1.AddPocketFreq(200, 1000, 0.3, 1);
			_histo1.AddPocketFreq(10, 40, 1, 2);
			_histo1.AddPocketFreq(60, 70, 1, 2);
			_histo1.AddPocketFreq(70, 160, 1, 2);
			_histo1.AddPocketFreq(200, 1000, 1, 2);
			_histo1.AddPocketFreq(20, 30, 2, 5);
			_histo1.AddPocketFreq(30, 40, 2, 5);
			_histo1.AddPocketFreq(40, 50, 2, 5);
			_histo1.AddPocketFreq(60, 90, 2, 5);
			_histo1.AddPocketFreq(100, 200, 2, 5);
			_histo1.AddPocketFreq(10, 30, 5, 7);
			_histo1.AddPocketFreq(30, 40, 5, 7);
			// This pocket and the next overlap: a wave of amplitude 65 lasting 0.16 lies in both,
			// and Add counts it in each.
			_histo1.AddPocketFreq(40, 70, 5, 7);
			_histo1.AddPocketFreq(60, 90, 5, 7);

			_histo2.AddPocketFreq(20, 30, 7, 9);
			_histo2.AddPocketFreq(50, 60, 7, 11);
			_histo2.AddPocketFreq(40, 120, 9, 11);
			_histo2.AddPocketFreq(20, 30, 11, 15);

			_histo3.AddPocketFreq(10, 20, 20, 30);
			// One pocket each, for C3-M2 filtered 10-35 (histo3) and 2-35 (histo4).
			_histo4.AddPocketFreq(200, 1000, 5, 30);
		}

		protected override void _ResetHisto()
		{
			_histo1.Reset();
			_histo2.Reset();
			_histo3.Reset();
			_histo4.Reset();
		}

		Filter _filter1 = new Filter(FilterTypes.BandPass, 0.2, 8.0);
		Filter _filter2 = new Filter(FilterTypes.BandPass, 5, 15);
		Filter _filter3 = new Filter(FilterTypes.BandPass, 10, 35);
		Filter _filter4 = new Filter(FilterTypes.BandPass, 2, 35);
		Filter _filter5 = new Filter(FilterTypes.BandPass, 0.1, 10);

		protected override double[] _CalculateFeatures(IPacket packet)
		{
			// The packet must be a DataPacket or the cast throws; if an entry isn't a DataSerie,
			// as gives null and the first use of that series throws.
			var slidingPacket = ((DataPacket)packet).Find("C3-M2") as DataSerie;
			var slidingPacket2 = ((DataPacket)packet).Find("O1-M2") as DataSerie;
			var eog1 = ((DataPacket)packet).Find("E1-M2") as DataSerie;
			var eog2 = ((DataPacket)packet).Find("E2-M1") as DataSerie;

			var features = new List<double>();
			// One FilterSingleChannel serves every pass; only its Filter is swapped before each
			// FilterSerie.
			var filterProcessor = new FilterSingleChannel();
			var buffer = new DataSerie();
			buffer.Alloc(slidingPacket.Count);

			filterProcessor.Filter = _filter1;
			filterProcessor.FilterSerie(slidingPacket, buffer);
			_CountWaves(buffer.Samples, slidingPacket.SamplingRate, _histo1);

			// A new buffer per pass, so each container is fed from the unfiltered source through
			// one filter, never from an earlier pass's output.
			buffer = new DataSerie();
			buffer.Alloc(slidingPacket2.Count);
			filterProcessor.Filter = _filter2;
			filterProcessor.FilterSerie(slidingPacket2, buffer);
			_CountWaves(buffer.Samples, slidingPacket2.SamplingRate, _histo2);

			buffer = new DataSerie();
			buffer.Alloc(slidingPacket.Count);
			filterProcessor.Filter = _filter3;
			filterProcessor.FilterSerie(slidingPacket, buffer);
			_CountWaves(buffer.Samples, slidingPacket.SamplingRate, _histo3);

			buffer = new DataSerie();
			buffer.Alloc(slidingPacket.Count);
			filterProcessor.Filter = _filter4;
			filterProcessor.FilterSerie(slidingPacket, buffer);
			_CountWaves(buffer.Samples, slidingPacket.SamplingRate, _histo4);

			// This order fixes feature positions: histo1 at 0-15, histo2 at 16-19, histo3 at 20,
			// histo4 at 21, similarity at 22.
			features.AddRange(_histo1.Feature);
			features.AddRange(_histo2.Feature);
			features.AddRange(_histo3.Feature);
			features.AddRange(_histo4.Feature);

			buffer = new DataSerie();
			buffer.Alloc(eog1.Count);
			filterProcessor.Filter = _filter5;
			filterProcessor.FilterSerie(eog1, buffer);
			double[] e1 = buffer.Samples;

			buffer = new DataSerie();
			buffer.Alloc(eog2.Count);
			filterProcessor.Filter = _filter5;
			filterProcessor.FilterSerie(eog2, buffer);
			// e1 still refers to the previous series' samples, since buffer was replaced by a new
			// DataSerie instead of refilled.
			double[] e2 = buffer.Samples;

			// dotProduct / (d1 * d2) is the cosine similarity of the two eye signals and lies in [-1, 1].
			double dotProduct = e1.DotProd(e2);
			double d1 = e1.NormL2();
			double d2 = e2.NormL2();
			double cor = 0;

			// When either eye channel is flat (norm 0), the division is skipped and cor stays 0.
			if (d1 * d2 > 4.94e-321)
				cor = dotProduct / (d1 * d2);
			// Because we are using a single element of cross correlation we have
			// low resolution of values with lots chopping the result in small ranges
			// more helpful if the result is between 0 and 1
			cor = (cor + 1) / 2;

			// After the shift, cor −1 gives 0, 0 gives 0.5 (also the flat-channel case), and 1
			// gives 1.
			features.Add(cor);


			return features.ToArray();
		}
	}

	/// <summary>
	/// Keeps pockets in insertion order; Add tests each wave against every pocket, and Feature or
	/// Feature2 reads one total per pocket in that order.
	/// </summary>
	public class HistogramContainer
	{
		internal class Pocket
		{
			public double MinAmp, MaxAmp, MinDur, MaxDur;
			int _count;
			double _totalDuration;
			/// <summary>
			/// Both ranges are half-open, so adjacent pockets such as (20, 30) and (30, 40) split
			/// amplitude 30 without counting it twice.
			/// </summary>
			public bool AddIfFits(double amplitude, double duration)
			{
				if (amplitude >= MinAmp && amplitude < MaxAmp && duration >= MinDur && duration < MaxDur)
				{
					_count++;
					_totalDuration += duration;
					return true;
				}

				return false;
			}
			public int Count { get { return _count; } }
			public double Duration { get { return _totalDuration; } }
			public void Reset()
			{
				_count = 0;
				_totalDuration = 0;
			}
		}

		List<Pocket> _pockets = new List<Pocket>();
		/// <summary>
		/// When true, Feature divides every duration total by 30.
		/// </summary>
		bool _scale = true;
		public HistogramContainer(bool scale = true)
		{
			_scale = scale;
		}

		public void AddPocketFreq(double minAmplitude, double maxAmplitude, double minFreq, double maxFreq)
		{
			// A higher frequency means a shorter wave, so maxFreq sets the lower duration bound:
			// (10, 20, 20, 30) gives durations from 1/30 ≈ 0.033 to below 0.05. A minFreq of 0
			// makes MaxDur positive infinity.
			_pockets.Add(new Pocket() { MinAmp = minAmplitude, MaxAmp = maxAmplitude, MinDur = 1 / maxFreq, MaxDur = 1 / minFreq });
		}

		public void AddPocket(double minAmplitude, double maxAmplitude, double minDuration, double maxDuration)
		{
			_pockets.Add(new Pocket() { MinAmp = minAmplitude, MaxAmp = maxAmplitude, MinDur = minDuration, MaxDur = maxDuration });
		}

		public void Add(double amplitude, double duration)
		{
			// No early exit: a wave adds to every pocket it fits, and the bool from AddIfFits is
			// not used.
			foreach (var p in _pockets)
				p.AddIfFits(amplitude, duration);
		}

		public double[] Feature2
		{
			get
			{
				var feature = new double[_pockets.Count];

				for (int i = 0; i < _pockets.Count; i++)
					feature[i] = _pockets[i].Count;

				return feature;
			}
		}

		/// <summary>
		/// Summed durations per pocket: three waves of 0.5 give 1.5, or 0.05 when scaled.
		/// </summary>
		public double[] Feature
		{
			get
			{
				var feature = new double[_pockets.Count];

				for (int i = 0; i < _pockets.Count; i++)
				{
					feature[i] = _pockets[i].Duration;
					if (_scale) feature[i] /= 30;
				}

				return feature;
			}
		}

		internal void Reset()
		{
			foreach (var p in _pockets)
				p.Reset();
		}
	}

	/// <summary>
	/// Yields 15 values: 6 durations of C3-M2 filtered 0.5-8, 2 of O1-M2 filtered 5-15, 6 of C3-M2
	/// filtered 10-30, each divided by 30 through the default scaling, then the eye similarity.
	/// </summary>
	public class HistogramFeatureCalculator2 : AHistogramFeatureCalculatorBase
	{
		double[] _previousFeature;
		HistogramContainer _histo1, _histo2, _histo3;

		Filter _filter1 = new Filter(FilterTypes.BandPass, 0.5, 8.0);
		Filter _filter2 = new Filter(FilterTypes.BandPass, 5, 15);
		Filter _filter3 = new Filter(FilterTypes.BandPass, 10, 30);
		Filter _filter4 = new Filter(FilterTypes.BandPass, 0.1, 10);

		public HistogramFeatureCalculator2()
		{
			_previousFeature = Enumerable.Repeat(0.0, 15).ToArray();
		}

		public override Guid FeatureCalculatorId
		{
			get { return Data.FeatureCalculators.SleepFeature3; }
		}

		protected override void _CreateHisto()
		{
			_histo1 = new HistogramContainer();
			_histo2 = new HistogramContainer();
			_histo3 = new HistogramContainer();

			_histo1.AddPocketFreq(25, 50, 0.3, 2);
			_histo1.AddPocketFreq(70, 200, 0.3, 2);
			_histo1.AddPocketFreq(20, 40, 2, 5);
			_histo1.AddPocketFreq(40, 120, 2, 5);
			_histo1.AddPocketFreq(5, 30, 5, 7);
			_histo1.AddPocketFreq(30, 75, 5, 7);

			_histo2.AddPocketFreq(5, 25, 7, 13);
			_histo2.AddPocketFreq(25, 100, 7, 13);

			_histo3.AddPocketFreq(10, 25, 11, 16);
			_histo3.AddPocketFreq(25, 80, 11, 16);
			_histo3.AddPocketFreq(5, 20, 16, 20);
			_histo3.AddPocketFreq(20, 50, 16, 20);
			_histo3.AddPocketFreq(5, 20, 20, 30);
			_histo3.AddPocketFreq(20, 30, 20, 30);
		}

		protected override void _ResetHisto()
		{
			_histo1.Reset();
			_histo2.Reset();
			_histo3.Reset();
		}

		protected override double[] _CalculateFeatures(IPacket packet)
		{
			var slidingPacket = ((DataPacket)packet).Find("C3-M2") as DataSerie;
			var slidingPacket2 = ((DataPacket)packet).Find("O1-M2") as DataSerie;
			var eog1 = ((DataPacket)packet).Find("E1-M2") as DataSerie;
			var eog2 = ((DataPacket)packet).Find("E2-M1") as DataSerie;

			var features = new List<double>();
			var filterProcessor = new FilterSingleChannel();
			var buffer = new DataSerie();
			buffer.Alloc(slidingPacket.Count);

			filterProcessor.Filter = _filter1;
			filterProcessor.FilterSerie(slidingPacket, buffer);
			_CountWaves(buffer.Samples, slidingPacket.SamplingRate, _histo1);

			buffer = new DataSerie();
			buffer.Alloc(slidingPacket2.Count);
			filterProcessor.Filter = _filter2;
			filterProcessor.FilterSerie(slidingPacket2, buffer);
			_CountWaves(buffer.Samples, slidingPacket2.SamplingRate, _histo2);

			buffer = new DataSerie();
			buffer.Alloc(slidingPacket.Count);
			filterProcessor.Filter = _filter3;
			filterProcessor.FilterSerie(slidingPacket, buffer);
			_CountWaves(buffer.Samples, slidingPacket.SamplingRate, _histo3);



			features.AddRange(_histo1.Feature);
			features.AddRange(_histo2.Feature);
			// Feature positions: histo1 at 0-5, histo2 at 6-7, histo3 at 8-13, similarity at 14.
			features.AddRange(_histo3.Feature);

			buffer = new DataSerie();
			buffer.Alloc(eog1.Count);
			filterProcessor.Filter = _filter4;
			filterProcessor.FilterSerie(eog1, buffer);
			double[] e1 = buffer.Samples;

			buffer = new DataSerie();
			buffer.Alloc(eog2.Count);
			filterProcessor.Filter = _filter4;
			filterProcessor.FilterSerie(eog2, buffer);
			double[] e2 = buffer.Samples;

			double dotProduct = e1.DotProd(e2);
			double d1 = e1.NormL2();
			double d2 = e2.NormL2();
			double cor = 0;

			if (d1 * d2 > 4.94e-321)
				cor = dotProduct / (d1 * d2);
			// Because we are using a single element of cross correlation we have
			// low resolution of values with lots chopping the result in small ranges
			// more helpful if the result is between 0 and 1
			cor = (cor + 1) / 2;

			features.Add(cor);

			return features.ToArray();
		}
	}

	/// <summary>
	/// Yields 208 wave counts of C3-M2: 16 amplitude bands times 13 frequency bands.
	/// </summary>
	public class HistogramFeatureCalculator3 : AHistogramFeatureCalculatorBase
	{
		HistogramContainer _histo;

		/// <summary>
		/// Thirteen bands with the same edges as freqs in _CreateHisto; every band's output goes to
		/// the one container, whose pockets span all 13 frequency bands.
		/// </summary>
		Filter[] _filterBank = new Filter[] 
		{
			new Filter(FilterTypes.BandPass, 0.5, 1.0),
			new Filter(FilterTypes.BandPass, 1, 2),
			new Filter(FilterTypes.BandPass, 2, 5),
			new Filter(FilterTypes.BandPass, 5, 7),
			new Filter(FilterTypes.BandPass, 7, 9),
			new Filter(FilterTypes.BandPass, 9, 11),
			new Filter(FilterTypes.BandPass, 11, 13),
			new Filter(FilterTypes.BandPass, 13, 15),
			new Filter(FilterTypes.BandPass, 15, 17),
			new Filter(FilterTypes.BandPass, 17, 20),
			new Filter(FilterTypes.BandPass, 20, 25),
			new Filter(FilterTypes.BandPass, 25, 30),
			new Filter(FilterTypes.BandPass, 30, 35)
		};
		Filter _filter1 = new Filter(FilterTypes.BandPass, 0.2, 8.0);
		Filter _filter2 = new Filter(FilterTypes.BandPass, 5, 15);
		Filter _filter3 = new Filter(FilterTypes.BandPass, 10, 30);
		public override Guid FeatureCalculatorId
		{
			get { return Data.FeatureCalculators.SleepFeature4; }
		}

		protected override double[] _CalculateFeatures(IPacket packet)
		{
			var slidingPacket = ((DataPacket)packet).Find("C3-M2") as DataSerie;
			var features = new List<double>();
			var filterProcessor = new FilterSingleChannel();
			DataSerie buffer;
			foreach (var filter in _filterBank)
			{
				buffer = new DataSerie();
				buffer.Alloc(slidingPacket.Count);
				filterProcessor.Filter = filter;
				filterProcessor.FilterSerie(slidingPacket, buffer);
				_CountWaves(buffer.Samples, slidingPacket.SamplingRate, _histo);
			}
			features.AddRange(_histo.Feature2);

			return features.ToArray();
		}

		/// <summary>
		/// 16 and 13 after _CreateHisto, giving the shape of the 208 counts.
		/// </summary>
		public int AmplitudeCount { get; private set; }
		public int FrequencyCount { get; private set; }

		/// <summary>
		/// Tab-terminated labels in pocket order, e.g. "0uV-10uV\t10uV-20uV\t..."; null until
		/// _CreateHisto runs.
		/// </summary>
		public string Amplitudes { get; private set; }
		public string Frequencies { get; private set; }

		protected override void _CreateHisto()
		{
			AmplitudeCount = 0;
			FrequencyCount = 0;

			var amp = new StringBuilder();
			var freq = new StringBuilder();

			
			_histo = new HistogramContainer(false);


			// Consecutive values form bands: 14 edges give 13 frequency bands, 17 edges give 16
			// amplitude bands.
			double[] freqs = {  .5, 1, 2, 5, 7, 9, 11, 13, 15, 17, 20, 25, 30, 35};
			double[] ampls = { 0, 10, 20, 30, 40, 50, 60, 70, 80, 90, 100, 120, 140, 160, 180, 200, 1000 };

			// Amplitude-major order: pocket index is i * 13 + j, so amplitude 20-30 (i = 2) with
			// frequency 5-7 (j = 3) is feature 29.
			for (int i=0; i < ampls.Length-1; i++)
			{
				for (int j = 0; j < freqs.Length-1; j++)
				{
					_histo.AddPocketFreq(ampls[i], ampls[i + 1], freqs[j], freqs[j + 1]);
				}
			}

			for (int i = 0; i < ampls.Length - 1; i++)
			{
				AmplitudeCount++;
				amp.AppendFormat("{0}uV-{1}uV\t", ampls[i], ampls[i+1]);
			}
			Amplitudes = amp.ToString();

			for (int j = 0; j < freqs.Length - 1; j++)
			{
				FrequencyCount++;
				// {0:n2} follows the current culture: "0.50Hz-1.00Hz\t" under the invariant
				// culture, a comma decimal under others.
				freq.AppendFormat("{0:n2}Hz-{1:n2}Hz\t", freqs[j], freqs[j + 1]);
			}
			Frequencies = freq.ToString();
		}

		protected override void _ResetHisto()
		{
			_histo.Reset();
		}
	}

	/// <summary>
	/// Yields 14 unscaled durations of C3-M2; all three filtered versions feed the same container,
	/// so a pocket sums waves from every pass.
	/// </summary>
	public class HistogramFeatureCalculator5 : AHistogramFeatureCalculatorBase
	{

		Filter _filter1 = new Filter(FilterTypes.BandPass, 0.2, 8);
		Filter _filter2 = new Filter(FilterTypes.BandPass, 5, 15);
		Filter _filter3 = new Filter(FilterTypes.BandPass, 10, 35);

		HistogramContainer _histo1;
		public override Guid FeatureCalculatorId
		{
			get { return Data.FeatureCalculators.SleepFeature6; }
		}

		protected override void _CreateHisto()
		{
			_histo1 = new HistogramContainer(false);

			_histo1.AddPocketFreq(0, 10, .5, 7);
			_histo1.AddPocketFreq(70, 160, .5, 2);
			_histo1.AddPocketFreq(10, 40, 2, 5);
			_histo1.AddPocketFreq(60, 90, 2, 5);
			_histo1.AddPocketFreq(10, 30, 5, 9);
			// Overlaps the pocket two lines below in amplitude 40-50: a wave of 45 lasting 0.1
			// counts in both.
			_histo1.AddPocketFreq(30, 50, 9, 11);
			_histo1.AddPocketFreq(50, 60, 9, 11);
			_histo1.AddPocketFreq(40, 1000, 9, 11);
			_histo1.AddPocketFreq(10, 20, 11, 35);
			_histo1.AddPocketFreq(20, 30, 11, 15);
			_histo1.AddPocketFreq(30, 40, 11, 17);
			_histo1.AddPocketFreq(30, 40, 20, 35);
			_histo1.AddPocketFreq(200, 1000, .5, 1);
			_histo1.AddPocketFreq(200, 1000, 5, 35);
		}

		protected override void _ResetHisto()
		{
			_histo1.Reset();
		}

		protected override double[] _CalculateFeatures(IPacket packet)
		{
			var slidingPacket = ((DataPacket)packet).Find("C3-M2") as DataSerie;
			var features = new List<double>();
			var filterProcessor = new FilterSingleChannel();
			DataSerie buffer;
			buffer = new DataSerie();
			buffer.Alloc(slidingPacket.Count);
			filterProcessor.Filter = _filter1;
			filterProcessor.FilterSerie(slidingPacket, buffer);
			_CountWaves(buffer.Samples, slidingPacket.SamplingRate, _histo1);

			buffer = new DataSerie();
			buffer.Alloc(slidingPacket.Count);
			filterProcessor.Filter = _filter2;
			filterProcessor.FilterSerie(slidingPacket, buffer);
			_CountWaves(buffer.Samples, slidingPacket.SamplingRate, _histo1);

			buffer = new DataSerie();
			buffer.Alloc(slidingPacket.Count);
			filterProcessor.Filter = _filter3;
			filterProcessor.FilterSerie(slidingPacket, buffer);
			_CountWaves(buffer.Samples, slidingPacket.SamplingRate, _histo1);

			features.AddRange(_histo1.Feature);
			return features.ToArray();
		}
	}
}
