/*
 * Holds a data series and reports its mean, median, variance, skewness and kurtosis, plus the same
 * figures for a copy scaled by one over the median. The figures are recomputed on every read; the
 * scaled copy is stored and rebuilt whenever Data is set.
 */
using Toolbox.Utils;
using Toolbox.PellaNix;
using System.Linq;

namespace ralvaTra.Signum.MachineLearning.Logics {
	public class StatisticalSerie : NotifyPropertyChanged {
		private double[] _data;

		public StatisticalSerie() {
		}

		public StatisticalSerie(double[] data) {
			this.Data = data;
		}

		private double[] _medianNormalized;
		public double[] Data {
			get { return _data; }

			set {
				_data = value;
				// Cloning leaves the caller's array unscaled. For example, data [1, 2, 4] with
				// median 2 gives a copy of [0.5, 1, 2]; a zero median makes the factor infinite.
				_medianNormalized = (double[])_data.Clone();
				double median = this._data.Median();
				double invMedian = 1.0 / median;
				_medianNormalized.MulC(invMedian);

				// The dependent statistics are announced here so bound views re-read them after a
				// new series is set.
				_SendPropertyChanged(nameof(Data));
				_SendPropertyChanged(nameof(Mean));
				_SendPropertyChanged(nameof(Median));
				_SendPropertyChanged(nameof(Variance));
				_SendPropertyChanged(nameof(Skewness));
				_SendPropertyChanged(nameof(Kurtosis));
				_SendPropertyChanged(nameof(MedianNormalized));
				_SendPropertyChanged(nameof(NormalizedMean));
				_SendPropertyChanged(nameof(NormalizedMedian));
				_SendPropertyChanged(nameof(NormalizedVariance));
				_SendPropertyChanged(nameof(NormalizedSkewness));
				_SendPropertyChanged(nameof(NormalizedKurtosis));
			}
		}

		public double[] MedianNormalized {
			get { return _medianNormalized; }
		}

		public double Mean {
			get { return this.Data.Mean(); }
		}

		public double Median {
			get { return this.Data.Median(); }
		}

		public double Variance {
			get { return this.Data.Variance(); }
		}

		public double Skewness {
			get { return this.Data.Skewness(); }
		}

		public double Kurtosis {
			get { return this.Data.Kurtosis(); }
		}

		public double NormalizedMean {
			get { return this.MedianNormalized.Mean(); }
		}

		public double NormalizedMedian {
			get { return this.MedianNormalized.Median(); }
		}

		public double NormalizedVariance {
			get { return this.MedianNormalized.Variance(); }
		}

		public double NormalizedSkewness {
			get { return this.MedianNormalized.Skewness(); }
		}

		public double NormalizedKurtosis {
			get { return this.MedianNormalized.Kurtosis(); }
		}

		public double NormalizedMax {
			get { return MedianNormalized.Max(); }
		}
	}
}
