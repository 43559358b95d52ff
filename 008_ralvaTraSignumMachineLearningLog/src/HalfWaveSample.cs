/*
 * Wraps a TrainingSample and derives features from its first channel: two spectral power ratios,
 * plus sorted series of the amplitudes, durations and slopes of detected half waves. The work runs
 * lazily in _CalculateHalfWaves the first time Amplitudes, Durations or Slopes is read, and that
 * run fills all three, so the other two getters then return stored values. InterferencePower and
 * SlowWavePower are set only inside that same run, so they read as zero until one of the series
 * has been requested.
 */
using System;
using System.Linq;
using System.Windows.Input;
using System.Xml.Serialization;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.MachineLearning.Data;
using Toolbox.Utils;
using Toolbox.PellaNix;
using Toolbox.PellaNix.SignalProc;
using Detrend = Toolbox.PellaNix.SignalProc.Detrend;
using WindowType = Toolbox.PellaNix.SignalProc.WindowType;


namespace ralvaTra.Signum.MachineLearning.Logics {
	public class HalfWaveSample : NotifyPropertyChanged, ITrainingSample {
		public HalfWaveSample(TrainingSample sample) {
			this._sample = sample;
			_SendPropertyChanged(nameof(Amplitudes));
		}

		private TrainingSample _sample;
		public TrainingSample TrainingSample {
			get { return _sample; }
		}

		private double[] _firstSerieData;

		public void _CalculateHalfWaves() {
			int channels = this._sample.Channels;
			double[] filteredData = _sample.GetData();

			// A single-channel sample is used as is. Otherwise the first Duration times SampleRate
			// values are taken as the first channel: 30 s at 100 Hz gives 3000 values, copied as
			// 24000 bytes because Buffer.BlockCopy counts bytes.
			if (_sample.Channels < 2) {
				_firstSerieData = filteredData;
			} else {
				int length = (int)(_sample.Duration * _sample.SampleRate);
				_firstSerieData = new double[length];
				Buffer.BlockCopy(filteredData, 0, _firstSerieData, 0, length * sizeof(double));
			}

			// With no data the series stay null, so every later read of the three getters repeats
			// this attempt.
			if (_firstSerieData.Length == 0) {
				return;
			}

			this._CalcPower(_firstSerieData, _sample.SampleRate);
			WaveDetector detector = new WaveDetector();
			detector.MaxFrequency = 30.0;
			detector.SamplingRate = _sample.SampleRate;
			// Only matches is used below, with Item1 read as the amplitude and Item2 as the
			// duration.
			Tuple<double, double, bool, int, double>[] halfWaves = null, matches = null;
			detector.Detect(_firstSerieData, ref halfWaves, ref matches);
			double[] amplitudes = new double[matches.Length];
			double[] durations = new double[matches.Length];
			double[] slopes = new double[matches.Length];

			for (int i = 0; i < matches.Length; i++) {
				amplitudes[i] = matches[i].Item1;
				durations[i] = matches[i].Item2;
				// Slope is amplitude over duration, e.g. an amplitude of 40 over a duration of 0.2
				// gives 200.
				slopes[i] = matches[i].Item1 / matches[i].Item2;
			}

			amplitudes.SortAscend();
			durations.SortAscend();
			slopes.SortAscend();

			// Assigning through the setters raises a change notification for each series.
			this.Amplitudes = new StatisticalSerie(amplitudes);
			this.Durations = new StatisticalSerie(durations);
			this.Slopes = new StatisticalSerie(slopes);
		}

		/// <summary>
		/// Computes a Hann-windowed, mean-detrended power spectrum in blocks sized from a
		/// one-second interval, then stores two band-to-total power ratios.
		/// </summary>
		private void _CalcPower(double[] data, double samplingRate) {
			Fft64f fft = new Fft64f();
			fft.DetrendType = Detrend.Mean;
			fft.Overlap = 0.0;
			fft.Window = WindowType.Hann;

			double interval = 1.0;
			int blockLength = fft.BlockLength(samplingRate, interval);
			int count = fft.BinCount(blockLength);

			var powerSpectrum = new double[count];
			fft.PowerSpectrum(data, powerSpectrum, blockLength, data.Length);
			fft.Free();

			var spectrum = new Spectrum(powerSpectrum, count, fft.GetBinResolution(samplingRate, interval));

			// Interference is the larger of the bands around 50 Hz and 60 Hz, each taken as a
			// fraction of total power. Slow-wave power covers 0 to 1.99 Hz.
			InterferencePower = Math.Max(spectrum.BandPower(48.0, 52.0), spectrum.BandPower(58.0, 62.0)) / spectrum.TotalPower(0.0);
			SlowWavePower = spectrum.BandPower(0, 1.99) / spectrum.TotalPower(0.0);
		}

		/// <summary>
		/// Null until _CalculateHalfWaves has run, and reading Data does not trigger that run.
		/// </summary>
		public double[] Data {
			get { return _firstSerieData; }
		}

		StatisticalSerie _amplitudes;
		public StatisticalSerie Amplitudes {
			get {
				if (_amplitudes == null) {
					_CalculateHalfWaves();
				}
				return _amplitudes;
			}

			set {
				_amplitudes = value;
				_SendPropertyChanged(nameof(Amplitudes));
			}
		}

		StatisticalSerie _durations;
		public StatisticalSerie Durations {
			get {
				if (_durations == null) {
					_CalculateHalfWaves();
				}
				return _durations;
			}

			set {
				_durations = value;
				_SendPropertyChanged(nameof(Durations));
			}
		}

		StatisticalSerie _slopes;
		public StatisticalSerie Slopes {
			get {
				if (_slopes == null) {
					_CalculateHalfWaves();
				}
				return _slopes;
			}
			set {
				_slopes = value;
				_SendPropertyChanged(nameof(Slopes));
			}
		}

		double _interferencePower;
		public double InterferencePower {
			get { return _interferencePower; }
			set {
				_interferencePower = value;
				_SendPropertyChanged("InterferencePower");
			}
		}

		public ICommand DeleteTrainingSampleCommand { get; set; }

		/// <summary>
		/// Passes straight through to the wrapped sample without raising a change notification,
		/// unlike ClassifcationTypeId.
		/// </summary>
		public Guid TrainingSampleId {
			get { return _sample.TrainingSampleId; }
			set { _sample.TrainingSampleId = value; }
		}

		public double SamplingRate => _sample.SampleRate;

		double _classification;
		public double Classification {
			get { return _classification; }
			set {
				_classification = value;
				_SendPropertyChanged(nameof(Classification));
			}
		}

		public Guid ClassifcationTypeId {
			get { return _sample.ClassifcationTypeId; }
			set {
				_sample.ClassifcationTypeId = value;
				_SendPropertyChanged(nameof(ClassifcationTypeId));
			}
		}

		ClassificationType[] _classificationTypes;
		public ClassificationType[] ClassificationTypes {
			get { return _classificationTypes; }

			set {
				_classificationTypes = value;
				_SendPropertyChanged(nameof(ClassificationTypes));
			}
		}

		double _slowwavePower;
		public double SlowWavePower {
			get { return _slowwavePower; }
			set {
				_slowwavePower = value;
				_SendPropertyChanged(nameof(SlowWavePower)); ;
			}
		}
	}
}
