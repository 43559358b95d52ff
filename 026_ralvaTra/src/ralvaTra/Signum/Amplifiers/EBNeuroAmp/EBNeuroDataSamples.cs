namespace ralvaTra.Signum.Amplifiers.EBNeuroAmp
{
	using System;
	using EBNeuro.Hardware.Device;
	using ralvaTra.Signum.Data;

	/// <summary>
	/// EBNeuroAmplifierDataSamples
	/// </summary>
	internal class EBNeuroDataSamples
	{
		/// <summary>
		/// Ctor
		/// </summary>
		/// <param name="dataSamples"></param>
		/// <param name="pcTime"></param>
		/// <param name="hwTime"></param>
		internal EBNeuroDataSamples(float[][] dataSamples, DateTime pcTime, DateTime hwTime)
		{
			DataSamples = dataSamples;
			PCTime = pcTime;
			HwTime = hwTime;
		}

		/// <summary>
		/// Ctor
		/// </summary>
		/// <param name="impedance"></param>
		/// <param name="pcTime"></param>
		internal EBNeuroDataSamples(Impedance[] impedance, DateTime pcTime)
		{
			// Impedance samples carry no hardware time and no data samples, so HwTime stays at its
			// default and both counts return 0.
			ImpdanceData = impedance;
			PCTime = pcTime;
		}

		/// <summary>
		/// Get sample count
		/// </summary>
		public int SampleCount
		{
			get
			{
				if (DataSamples == null || DataSamples.Length == 0)
				{
					return 0;
				}

				// The sample count is taken from the first channel only, so all channels are
				// expected to hold the same number of samples.
				return DataSamples[0].Length;
			}
		}

		/// <summary>
		/// Get channel count
		/// </summary>
		public int ChannelCount
		{
			get
			{
				if (DataSamples == null)
				{
					return 0;
				}

				return DataSamples.Length;
			}
		}

		/// <summary>
		/// Gets the PC time when the callback was fired
		/// </summary>
		internal DateTime PCTime { get; private set; }

		/// <summary>
		/// Gets the HW time when the callback was fired
		/// </summary>
		internal DateTime HwTime { get; private set; }

		/// <summary>
		/// Get/set the actual data samples
		/// </summary>
		internal float[][] DataSamples { get; private set; }

		/// <summary>
		/// Impedance
		/// </summary>
		internal Impedance[] ImpdanceData { get; private set; }
	}
}
