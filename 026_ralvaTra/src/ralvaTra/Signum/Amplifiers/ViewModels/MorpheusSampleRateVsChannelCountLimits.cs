/*
 * Holds a channel count limit for each sampling rate, with and without a DC filter, and looks it
 * up by rate or by channel count.
 */
using System.Collections.Generic;

using ralvaTra.Signum.Data;


namespace ralvaTra.Signum.Amplifiers.ViewModels
{
  public class SampleRateChannelCountLimit
  {
    public int SampleRate { get; set; }

    public int ChannelCount { get; set; }
    public int ChannelCountWithDCfilter { get; set; }

  }

  public class AmplifierSampleRateVsChannelCountLimits
  {
    public List<SampleRateChannelCountLimit> SampleRateChannelCountLimits { get; set; } = new List<SampleRateChannelCountLimit>();
    /// <summary>
    /// Compares the rate, cast to double, with each entry in turn; returns 0 when no entry matches.
    /// </summary>
    public int GetChannelCountLimitsForSamplingRate(SamplingRate rate, bool isDCfilter)
    {
      foreach (var item in SampleRateChannelCountLimits)
      {
        if ((double)rate == item.SampleRate)
        {
          return isDCfilter ? item.ChannelCountWithDCfilter : item.ChannelCount;
        }
      }
      return 0;
    }

    /// <summary>
    /// Starts from the first entry's rate, which throws on an empty list, and keeps the last entry
    /// whose limit is strictly above channelCount. For example, with entries 128/20 and 256/10 and
    /// 15 channels, the result is 128.
    /// </summary>
    public int GetReducedSamplingRateForChannelCount(int channelCount, bool isDCfilter)
    {
      int reducedSR = SampleRateChannelCountLimits[0].SampleRate;
      foreach (var item in SampleRateChannelCountLimits)
      {
        var chCountLimit = isDCfilter ? item.ChannelCountWithDCfilter : item.ChannelCount;
        if (channelCount < chCountLimit)
          reducedSR = item.SampleRate;
      }
      return reducedSR;
    }

  }

}
