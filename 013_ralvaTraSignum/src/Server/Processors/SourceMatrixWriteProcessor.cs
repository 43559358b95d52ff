/*
 * Every incoming data packet is unmixed with a matrix read for its timestamp. When no matrix is
 * stored, the FENVEZA and EKG series are extracted and ICA computes one, warm-started from the
 * matrix stored one packet duration earlier if present, and the result is written back. The output
 * is a single packet in which the FENVEZA and EKG series get the lowest Index values. The default
 * preprocessor names ReadProcessor, so input normally comes from it.
 */
using System;
using System.Collections.Generic;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Processors;
using log4net;
using Toolbox.PellaNix;
using ralvaTra.Signum.Data.Packets;
using ralvaTra.Signum.Server.Packets;
using ralvaTra.Signum.Server.Calc;
using Toolbox.PellaNix.ICA;

namespace ralvaTra.Signum.Server.Processors
{
  /// <summary>
  /// Unmixes FENVEZA and EKG series with a source matrix stored for the packet's timestamp, computing
  /// and storing one by ICA when none is stored.
  /// </summary>
  public class SourceMatrixWriteProcessor : AProcessor, IDataAccessProcessor
  {
    private static readonly ILog _logger = LogManager.GetLogger(typeof(SourceMatrixWriteProcessor));

    /// <summary>
    /// Must be set before packets arrive, since _Process reads and writes matrices through it
    /// without a null check.
    /// </summary>
    public IDataAccess DataAccess { private get; set; }

    public SourceMatrixWriteProcessor()
    {
      this._preProcessDefault = "ralvaTra.Signum.Server.Processors.ReadProcessor";
    }

    protected override bool _Process(IPacket packetIn, out IPacket[] packetsOut)
    {
      if (packetIn.PacketType != PacketTypes.DataPacket)
      {
        // Packets other than data packets are dropped and processing reports false.
        packetsOut = new IPacket[0];
        return false;
      }

      var dPackIn = packetIn as DataPacket;
      var dt = dPackIn.Timestamp;

      var sourceMatrix = this.DataAccess.ReadMatrix(dt, SeriesDescriptions.FENVEZA) as MatrixPacket;
      MaMatrix m = null;
      DataPacket mix;
      if (sourceMatrix == null)
      {
        var ffc = dPackIn.GetSeries(new Guid[] { SeriesDescriptions.FENVEZA, SeriesDescriptions.EKG }) as DataPacket;

        var f = new MaMatrix();
        MaMatrixExstensions.FromDataPacket(f, ffc);

        //Resetting the mixing matrix cause OVERFLOW
        for (int c = 0; c < f.Columns; c++)
        {
          if (f.MaxAbs(c) > 1e30) f.SetColumnValue(0D, c);
        }
        MaMatrix oldMix = null;

        m = new MaMatrix();
        // This is the timestamp one packet duration earlier, where the previous same-length
        // packet's matrix would have been written.
        var start = dPackIn.Timestamp - dPackIn.Duration;

        var prevMatrix = this.DataAccess.ReadMatrix(start, SeriesDescriptions.FENVEZA) as MatrixPacket;
        var parameters = new ICAParams();
        // These are shared settings: the branches below override MaxIterations with 30 for a warm
        // start and 80 for a cold one.
        parameters.MaxIterations = 50;
        parameters.DetermEQ1 = false;
        parameters.MaxSeconds = 10;
        parameters.Whitening = true;
        parameters.UseOldMix = false;

        if (prevMatrix!=null)
        {
          //We read the previous matrix
          parameters.MaxIterations = 30;
          parameters.UseOldMix = true;
          oldMix = prevMatrix.Matrix;
          ICAHelper.ICA(f, oldMix, m, ffc.BaseSamplingRate, parameters);
        }
        else
        {
          //There is no prev matrix available. We run a slower ICA calculation.
          parameters.MaxIterations = 80;
          ICAHelper.ICA(f, null, m, ffc.BaseSamplingRate, parameters);
        }

        MatrixPacket unmixmatrix = new MatrixPacket(m);
        unmixmatrix.Timestamp = dPackIn.Timestamp;
        unmixmatrix.SeriesDescriptionId = SeriesDescriptions.FENVEZA;
        // Storing the matrix lets a later packet with this timestamp reuse it, and lets the
        // following packet find it as its previous matrix.
        this.DataAccess.Write(unmixmatrix);

      }
      else
      {
        m = sourceMatrix.Matrix;
      }

      // The stored matrix and the newly computed one go through the same unmixing.
      mix = DataPacketUnsafe.Unmix(dPackIn, m, new Guid[] { SeriesDescriptions.FENVEZA, SeriesDescriptions.EKG });

      List<DataSerie> newSerie = new List<DataSerie>();
      List<DataSerie> otherSeries = new List<DataSerie>();
      for (int i = 0; i < dPackIn.Count; i++)
      {
        if (mix[i].SeriesDescriptionId == SeriesDescriptions.FENVEZA || mix[i].SeriesDescriptionId == SeriesDescriptions.EKG)
        {
          newSerie.Add(mix[i]);
          // FENVEZA and EKG series are renumbered from 0 in order; other series follow after them.
          newSerie[newSerie.Count - 1].Index = (short)(newSerie.Count - 1);
        }
        else
        {
          otherSeries.Add(mix[i]);
        }
      }

      for (int i = 0; i < otherSeries.Count; i++)
      {
        // Only the Index values change, and the series keep their positions in mix. For example,
        // EKG, X, FENVEZA, Y get indices 0, 2, 1, 3.
        otherSeries[i].Index = (short)(newSerie.Count + i);
      }
      packetsOut = new IPacket[1];
      packetsOut[0] = mix;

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
        // The data access is released in finally, so it is cleared even if base disposal throws;
        // exceptions from base disposal are discarded.
        this.DataAccess = null;
      }
    }
  }
}
