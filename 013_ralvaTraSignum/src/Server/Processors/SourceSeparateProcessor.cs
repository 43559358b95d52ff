/*
 * Unmixes the FENVEZA and EKG series of each data packet. It walks the samples in spans and, for
 * each span, reads the stored matrix at the span's start through DataAccess. It writes the matrix
 * times the channel vector into a clone of the packet, then renames the unmixed series by channel
 * order. Other packets pass through unchanged. No state is kept between packets, so Reset and
 * _InfoChanged have nothing to do.
 */
using System;
using System.Linq;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Processors;
using log4net;
using ralvaTra.Signum.Data.Packets;
using ralvaTra.Signum.Server.Packets;

namespace ralvaTra.Signum.Server.Processors
{
  /// <summary>
  /// Replaces the FENVEZA and EKG series by their sources Source1, Source2, ..., unmixed with the
  /// matrices SourceMatrixWriteProcessor stored; each matrix holds for MatrixPacket.MatrixBlockSize
  /// seconds from its timestamp.
  /// </summary>
  public class SourceSeparateProcessor : AProcessor, IDataAccessProcessor
  {
    private static readonly ILog _logger = LogManager.GetLogger(typeof(SourceSeparateProcessor));

    /// <summary>
    /// Must be set before the first data packet, since every span reads its matrix through it.
    /// </summary>
    public IDataAccess DataAccess { private get; set; }

    public SourceSeparateProcessor()
    {
      // The processor is named by a string, so renaming that class is not caught at compile time.
      this._preProcessDefault = "ralvaTra.Signum.Server.Processors.ReadProcessor";
    }

    protected override bool _Process(IPacket packetIn, out IPacket[] packetsOut)
    {
      if (packetIn.PacketType != PacketTypes.DataPacket)
      {
        packetsOut = new IPacket[] { packetIn };
        return true;
      }

      var dPackIn = packetIn as DataPacket;
      var sources = dPackIn.Clone() as DataPacket;
      var channels = Enumerable.Range(0, dPackIn.Count).Where(i => dPackIn[i].SeriesDescriptionId == SeriesDescriptions.FENVEZA
                                                             || dPackIn[i].SeriesDescriptionId == SeriesDescriptions.EKG).ToArray();
      // The count and the rate come from the first selected series, so all selected series are
      // taken to share length and rate. With no such series, the loop does not run.
      int count = channels.Length > 0 ? dPackIn[channels[0]].Count : 0;
      int from = 0;
      while (from < count)
      {
        double rate = dPackIn[channels[0]].SamplingRate;
        var time = dPackIn.Timestamp + TimeSpan.FromSeconds(from / rate);
        var sourceMatrix = this.DataAccess.ReadMatrix(time, SeriesDescriptions.FENVEZA) as MatrixPacket;
        if (sourceMatrix == null)
        {
          throw new InvalidOperationException("No source matrix stored for " + time.ToString("o") + "; generate the source matrices first.");
        }
        // sources = W * channels up to the end of this matrix's block (a whole block if it ends earlier).
        int to = (int)Math.Round(((sourceMatrix.Timestamp - dPackIn.Timestamp).TotalSeconds + MatrixPacket.MatrixBlockSize) * rate);
        // If the matrix ends at or before from, one whole block from from is taken instead, so
        // every pass advances. For example, a matrix starting 2 s before the packet ends round((B
        // − 2) × rate) samples in, where B is MatrixBlockSize.
        to = Math.Min(count, to > from ? to : from + (int)(MatrixPacket.MatrixBlockSize * rate));
        // Row r pairs with the r-th selected series, so the matrix must be channels.Length square.
        // Sums read dPackIn and write sources, so no result feeds a later row.
        for (int row = 0; row < channels.Length; row++)
        {
          var target = sources[channels[row]].Samples;
          for (int n = from; n < to; n++)
          {
            double sum = 0;
            for (int col = 0; col < channels.Length; col++)
              sum += sourceMatrix[row, col] * dPackIn[channels[col]].Samples[n];
            target[n] = sum;
          }
        }
        from = to;
      }

      // Named as ArtifactRemoverProcessor names sources, which the traces of source montages use.
      for (int i = 0; i < channels.Length; i++)
      {
        sources[channels[i]].Name = "Source" + (i + 1).ToString();
      }
      packetsOut = new IPacket[] { sources };
      return true;
    }

    #region Private methods

    protected override ILog _GetLogger()
    {
      return _logger;
    }

    public override void Reset()
    {

    }

    protected override void _InfoChanged(object sender, InfoChangedEventArgs e)
    {

    }

    #endregion

    protected override void Dispose(bool disposing)
    {
      try
      {
        base.Dispose(disposing);
      }
      catch { }
      finally
      {
        // Runs in finally, so the reference is dropped even when base disposal throws; the empty
        // catch discards that exception.
        this.DataAccess = null;
      }
    }
  }
}
