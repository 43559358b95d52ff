/*
 * Turns each incoming data packet into a trend packet of seizure probabilities. The packet is cut
 * into overlapping blocks using the current transformation settings. Each block goes through
 * Resample at the fixed rate and through ConvertPacket, then to the detector under a timeout. The
 * detector's probability, as a percentage, becomes one trend sample per block. Packets shorter
 * than one block, or with no series, yield a single zero packet at the trend rate instead.
 * Transformation info must reach _InfoChanged before any packet is processed, because the block
 * duration, trend rate and split step all derive from it.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Xml.Serialization;

using ralvaTra.Patient.Extensions;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;

using log4net;

using Toolbox.Utils;


namespace ralvaTra.Signum.Server.Processors
{
  public class BSNSDProcessor : BSNProcessorBase
  {
    private static ILog _logger = LogManager.GetLogger(typeof(BSNSDProcessor));

    private Transformation _transformation;

    private Segments _segments;
    /// <summary>
    /// Fixed rate handed to Resample for every block, whatever the input series rate is.
    /// </summary>
    private SamplingRate _bsnSamplingRate = new SamplingRate(256);

    private TimeSpan _blockDuration;
    /// <summary>
    /// Built in _InfoChanged from 1 and the whole-second step between block starts (BlockSize minus
    /// Overlap).
    /// </summary>
    private SamplingRate _trendSamplingRate;

    public BSNSDProcessor()
    {
    }

    protected override bool _Process(IPacket packetIn, out IPacket[] packetsOut)
    {
      try
      {
        if (packetIn.PacketType != PacketTypes.DataPacket)
        {
          packetsOut = Array.Empty<IPacket>();
          return false;
        }

        DataPacket dataPacketIn = packetIn as DataPacket;

        // split packet first
        if (dataPacketIn.Duration < _blockDuration || dataPacketIn.Count == 0)
        {
          // The zero packet spans one block duration at the trend rate, so the trend output keeps
          // moving when no full block is available.
          int samples = (int)(_blockDuration.TotalSeconds * _trendSamplingRate);

          DataPacket zeroPacket = MakeZeroPacket(dataPacketIn, _trendSamplingRate, samples, 1);
          packetsOut = new IPacket[] { zeroPacket };
          return true;
        }

        _logger.Info(string.Format("Original dureation {0}", dataPacketIn.Duration));
        DataPacket[] endPackets = _SplitPacket(dataPacketIn);

        _logger.Info(string.Format("Split packs: {0}", endPackets.Length));

        DataPacket trendPacket = new DataPacket();
        trendPacket.Timestamp = dataPacketIn.Timestamp;

        var trend = new DataSerie() { SamplingRate = _trendSamplingRate };
        trend.Alloc(endPackets.Length);

        for (int i = 0; i < endPackets.Length; i++)
        {
          _logger.Info(string.Format("Split dureation {0}", endPackets[i].Duration));

          // The whole-second block length is passed along with the target rate.
          DataPacket packetOrigRate = Resample(endPackets[i], _bsnSamplingRate, (int)_blockDuration.TotalSeconds);
          _logger.Info(string.Format("Resampled dureation {0}", packetOrigRate.Duration));

          DataPacketFloat packetFloat = ConvertPacket(packetOrigRate);
          // A skipped block leaves its trend slot as allocated, so the trend still has one slot
          // per block.
          if (packetFloat.Series.Count == 0)
          {
            //no data delivered from previous filter->filter samples=0
            continue;
          }

          Seizure seizure = new Seizure();

          try
          {
            // _defaultTimeoutSeconds is inherited; it sets how long the detector is allowed before
            // its token is cancelled.
            TimeSpan _springfieldTimeout = TimeSpan.FromSeconds(_defaultTimeoutSeconds);
            seizure = _Detect(packetFloat, _springfieldTimeout).GetAwaiter().GetResult();
          }
          catch (Exception ex)
          {
            _logger.Error(ex);
            // The rethrow reaches the outer catch, which logs again and returns false with no
            // packets, so one failing block discards the whole packet's trend.
            throw ex;
          }

          // Probability is scaled to percent, e.g. 0.37 becomes 37.
          trend[i] = (double)(seizure.Probability * 100);
        }

        trendPacket.Add(trend);
        _logger.Info($"TrendPacket dureation {trendPacket.Duration}");
        packetsOut = new IPacket[] { trendPacket };

        return true;
      }
      catch (Exception ex)
      {
        _logger.Error(ex);
        packetsOut = new IPacket[] { };
        return false;
      }
    }

    /// <summary>
    /// Blocks start every step seconds and last BlockSize seconds. For example, a 30 s packet with
    /// BlockSize 10 and Overlap 5 gives step 5 and nSplits (30-5)/5 = 5 blocks, starting at 0, 5,
    /// 10, 15 and 20 s. Fractional parts of step and of the numerator are truncated before
    /// dividing.
    /// </summary>
    private DataPacket[] _SplitPacket(DataPacket packet)
    {
      int step = (int)(_transformation.BlockSize - _transformation.Overlap);
      int nSplits = (int)(packet.Duration.TotalSeconds - _transformation.Overlap) / (int)step;

      DataPacket[] results = new DataPacket[nSplits];

      for (int outPack = 0; outPack < nSplits; outPack++)
      {
        results[outPack] = new DataPacket();
        results[outPack].Timestamp = packet.Timestamp + TimeSpan.FromSeconds(outPack * step);
        results[outPack].Duration = TimeSpan.FromSeconds(_transformation.BlockSize);
        results[outPack].BaseSamplingRate = packet.BaseSamplingRate;

        foreach (DataSerie serie in packet)
        {
          // The start index uses the sampling rate truncated to an integer, e.g. 255.9 Hz counts
          // as 255.
          int idx = (int)(outPack * step * (int)(double)serie.SamplingRate);
          // The last block is clipped to the samples remaining in the series.
          int samples = Math.Min(serie.Samples.Length - idx, (int)(_transformation.BlockSize * serie.SamplingRate));

          double[] s = serie.GetSamples(idx, samples) as double[];

          var outSerie = new DataSerie()
          {
            Name = serie.Name,
            Index = serie.Index,
            SamplingRate = serie.SamplingRate,
            Duration = _blockDuration
          };

          outSerie.Alloc(samples);

          for (int smp = 0; smp < samples; smp++)
          {
            outSerie[smp] = s[smp];
          }

          results[outPack].Add(outSerie);
        }
      }
      return results;
    }

    /// <summary>
    /// Runs the detector on a worker thread with a token that is cancelled after the timeout; the
    /// token passed to Task.Run only stops the delegate from starting, not one already running.
    /// </summary>
    private async Task<Seizure> _Detect(DataPacketFloat dataPacket, TimeSpan timeout)
    {
      using (CancellationTokenSource cts = new CancellationTokenSource())
      {
        cts.CancelAfter((int)timeout.TotalMilliseconds);

        var seizure = await Task.Run(() => DataPacketFloatSTE.Detect(dataPacket, Mode.Global), cts.Token);

        return seizure;
      }
    }

    /// <summary>
    /// A new transformation replaces the block duration and the trend rate together, so later
    /// splits and zero packets use the new sizes.
    /// </summary>
    protected override void _InfoChanged(object sender, InfoChangedEventArgs e)
    {
      if (e.InfoType == InfoTypes.TransformationInfo)
      {
        _transformation = e.Info as Transformation;
        _blockDuration = System.TimeSpan.FromSeconds(_transformation.BlockSize);
        _trendSamplingRate = new SamplingRate(1, (int)(_transformation.BlockSize - _transformation.Overlap));

        return;
      }

      if (e.InfoType == InfoTypes.Segments)
      {
        _segments = e.Info as Segments;

        return;
      }
    }
  }
}
