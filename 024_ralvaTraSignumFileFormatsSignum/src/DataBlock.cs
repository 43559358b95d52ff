using ralvaTra.Signum.Data;
using Toolbox.Utils;
using System;
using System.Runtime.Serialization;
using System.Linq;

namespace ralvaTra.Signum.FileFormats.Signum
{
	#region DataBlock
	[DataContract]
	internal class DataBlock : SignumDataBase
	{
		#region (private members)
		[DataMember(Name = "AmplifierDescription")]
		private AmplifierDescription _amplifierDescription = null;

		[DataMember(Name = "Descriptions")]
		private ChannelDescriptions _descriptions = null;
		#endregion

		#region Constructors
		/// <summary>Constructor</summary>
		public DataBlock()
		{
		  // The default constructor assumes two bytes per sample and one-second frames until
		  // deserialized values replace them.
		  this.SampleSize = 2;
			this.DataFrameDuration = 1;
		}

		/// <summary>Constructor</summary>
		/// <param name="startTime"></param>
		/// <param name="streamPos"></param>
		/// <param name="amplifierSetup"></param>
		public DataBlock(DateTime startTime, long streamPos, AmplifierSetup amplifierSetup)
		{
			// Both checks matter because Descriptions and AmplifierDescription fall back to this
			// setup when no file values were stored.
			if (amplifierSetup == null)
				throw new ArgumentNullException("Amplifier Setup must not be null");
			if (amplifierSetup.Channels == null)
				throw new ArgumentException("AmplifierSetup.Channels must not be null");

			this.SampleSize = amplifierSetup.DataSampleSize;
			this.DataFrameDuration = 1;
			this.StartTime = startTime;
			this.StartStreamPos = streamPos;
			this.AmplifierSetup = amplifierSetup;
		}
		#endregion

		/// <summary>Start time</summary>
		[DataMember]
		public DateTime StartTime { get; set; }

		[DataMember]
		public double BaseSamplingRate { get; set; }

		[DataMember]
		public AmplifierSetup AmplifierSetup { get; set; }

		/// <summary>Amplifier information from file</summary>
		private AmplifierDescription AmplifierDescription
		{
			get
			{
				// Falls back to the setup's amplifier when the file held none; throws if
				// AmplifierSetup is also null.
				return _amplifierDescription ?? this.AmplifierSetup.Amplifier;
			}
		}

    /// <summary>Channel descriptions from file</summary>
    public ChannelDescriptions Descriptions
		{
			get
			{
				return _descriptions ?? this.AmplifierSetup.Channels;
			}
		}

		/// <summary>Duration of one data frame in seconds</summary>
		[DataMember]
		public int DataFrameDuration { get; set; }

		/// <summary>Position in stream from file</summary>
		[DataMember]
		public long StartStreamPos { get; set; }

		/// <summary>Size of a single sample in byte</summary>
		[DataMember]
		public int SampleSize { get; set; }

		/// <summary>Size of one frame for all the 'ON' channels</summary>
		public int DataFrameSize
    {
      get
      {
        // Uses the nominal SamplingRate of the 'ON' channels, whereas FrameSize uses
        // ComputedSamplingRate; the two can differ. Example: 2 bytes, 1 s, rates 256 and 512 give
        // 1536 bytes.
        return (int)(this.SampleSize * this.DataFrameDuration * (
          from x in this.OnChannels
          select (double)x.SamplingRate
          ).Sum());
      }
    }

    /// <summary>
    /// The currently on Descriptions
    /// </summary>
    public ChannelDescription[] OnChannels
    {
      get
      {
        return this.Descriptions.Where(d => d.On==true).ToArray();
      }
    }

    /// <summary>
    /// The size of a single frame for a given channel
    /// </summary>
    public int ChannelFrameSize(int channel)
    {
      // Indexes all descriptions, not only the 'ON' ones, so the channel index counts switched-off
      // channels too.
      return (int)(this.SampleSize * this.DataFrameDuration * this.Descriptions[channel].ComputedSamplingRate);
    }

    /// <summary>
    /// The total size of a single frame
    /// </summary>
    public int FrameSize
    {
      get
      {
        return (int)(this.SampleSize * this.DataFrameDuration * (
          from c in this.OnChannels select c.ComputedSamplingRate).Sum());
      }
    }

    /// <summary>
    /// Maps a time to the stream offset of the data frame containing it, using DataFrameSize rather
    /// than FrameSize. There is no upper bound check against the block's end.
    /// </summary>
    public bool DateToDataPos(DateTime date, out long streamPos)
    {
      TimeSpan ts = date - this.StartTime;
      streamPos = 0;

      // Truncates toward zero, so times less than one frame before StartTime still give frame 0
      // and succeed.
      int dataFrame = (int)(ts.TotalSeconds / this.DataFrameDuration);

      if (dataFrame < 0)
        return false;

      // Casting to long before multiplying keeps large frame indexes from overflowing int.
      streamPos = ((long)dataFrame * this.DataFrameSize + this.StartStreamPos);
      return true;
    }
	} //DataBlock
	#endregion
} //ns
