/*
 * Converts each series of an ECG data packet into an output series through one
 * PanTompkinsCalculator per series, keeping the input timestamp. Calculators are built on the
 * first packet and rebuilt, after disposing the old ones, when the series count grows or an input
 * rate changes. Settings come from the transformation info as a semicolon-separated string of
 * seven fields. A field that fails to parse falls back to its default, while a wrong field count
 * or an exception resets every setting. A derivation processor is named as the default
 * preprocessing step.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

using ralvaTra.Patient.Extensions;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using ralvaTra.Signum.Data.Processors;
using ralvaTra.Signum.Server.Calc;

using log4net;

using Toolbox.PellaNix;

namespace ralvaTra.Signum.Server.Processors
{
  // Pan Tompkins P R O C E S S O R

  /// <summary>
  /// ECG Peak Algorithms based on Pan-Tompkins
  ///
  /// In 1985, Pan and Tompkins implemented a real-time ECG peak detection algorithms
  /// based on updating thresholds and a series of filtering operations
  ///
  /// </summary>
  public class PanTompkinsProcessor : AProcessor
  {
    private static ILog _logger = LogManager.GetLogger(typeof(PanTompkinsProcessor));
    private Transformation _transformation;
    private List<PanTompkinsCalculator> _panTompkinsCalculators;
    /// <summary>
    /// One shared object: _InfoChanged changes it in place, and each new calculator receives it.
    /// </summary>
    private PanTompkinsParam _param = new PanTompkinsParam();
    private HRVisualization _defaultVisualization = HRVisualization.RR;
    private int _defaultBinLength = 200;
    private double _defaultUpperThreshold = 0.5;
    private double _defaultLowerThreshold = 0.15;
    private int _defaultMedianCount = 30;
    private int _defaultArtifactFactor = 10;
    private int _defaultRRCount = 8;

    public PanTompkinsProcessor()
    {
      // Names the processor to run before this one when none is configured.
      _preProcessDefault = "ralvaTra.Signum.Server.Processors.DerivationProcessor";
      _SetDefaultParam();
    }

    /// <summary>
    /// Process ECG data to QRS triggers
    /// </summary>
    protected override bool _Process(IPacket packetIn, out IPacket[] packetsOut)
    {
      try
      {
        if (packetIn.PacketType != PacketTypes.DataPacket)
        {
          packetsOut = new IPacket[] { };
          return false;
        }

        DataPacket dataIn = packetIn as DataPacket;

        // Packets with zero or negative duration produce no output.
        if (dataIn.Duration.TotalSeconds <= 0)
        {
          packetsOut = new IPacket[] { };
          return false;
        }

        TimeSpan duration = dataIn.Duration;
        List<DataPacket> retData = new List<DataPacket>();

        _AllocateCalculator(dataIn);

        DataPacket packet = new DataPacket();
        for (int i = 0; i < dataIn.Count; i++)
        {
          DataSerie dataSerie = new DataSerie();
          // The description of every output series is copied from its own input series.
          dataSerie.CopyDescriptionFrom(dataIn[i]);
          dataSerie.SamplingRate = new SamplingRate(_panTompkinsCalculators[i].GetOutputSamplingRate());
          // The first output point lies one output sample period in, e.g. 0.01 at a 100 Hz output
          // rate.
          dataSerie.FirstX = 1.0 / _panTompkinsCalculators[i].GetOutputSamplingRate();

          // The first series decides the allocation for every series. When it is empty, the size
          // is duration times rate, rounded; e.g. 2 s at 50 Hz gives 100 samples.
          if (dataIn[0].Samples.Length == 0)
          {
            dataSerie.Alloc((int)(duration.TotalSeconds * dataSerie.SamplingRate + 0.5));
          }
          else
          {
            dataSerie.Alloc(_panTompkinsCalculators[i].GetSamplesOut(dataIn[0].Count));
          }

          // The calculator writes into the samples allocated just above, so allocation must come
          // first.
          _panTompkinsCalculators[i].Calculate(dataIn[i].Samples, dataSerie.Samples);

          packet.Add(dataSerie);
        }

        packet.Timestamp = dataIn.Timestamp;

        retData.Add(packet);

        var arr = retData.ToArray();
        packetsOut = arr;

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
    /// Rebuilds all calculators when none exist, a series has no calculator, or any input sampling
    /// rate differs from the one a calculator was built for.
    /// </summary>
    private void _AllocateCalculator(DataPacket dataIn)
    {
      bool doAlloc = false;

      if (_panTompkinsCalculators != null && _panTompkinsCalculators.Count != 0)
      {
        // A packet with more series than there are calculators forces a rebuild.
        for (int i = 0; i < dataIn.Count; i++)
        {
          // Rates are rounded to whole hertz, e.g. 249.7 becomes 250; a zero series rate falls
          // back to the packet's base rate, matching how the calculators were built.
          var inRate = (int)(dataIn[i].SamplingRate + 0.5);
          if (inRate == 0)
            inRate = (int)(dataIn.BaseSamplingRate + 0.5);
          // Fewer series than calculators does not force a rebuild; the extra calculators are
          // kept.
          doAlloc = i >= _panTompkinsCalculators.Count || inRate != _panTompkinsCalculators[i].GetInputSamplingRate();

          if (doAlloc == true)
          {
            break;
          }
        }
      }
      else
      {
        doAlloc = true;
      }

      if (doAlloc == true)
      {
        // Old calculators are disposed before the list is replaced so their resources are not kept
        // alive.
        if (_panTompkinsCalculators != null)
        {
          foreach (var pt in _panTompkinsCalculators)
          {
            pt.Dispose();
          }
        }

        _panTompkinsCalculators = new List<PanTompkinsCalculator>();


        foreach (DataSerie dataSerie in dataIn)
        {
          int iSamplingRate = (int)(dataSerie.SamplingRate + 0.5);

          if (iSamplingRate == 0)
          {
            iSamplingRate = (int)(dataIn.BaseSamplingRate + 0.5);
          }

          // A fixed oversampling factor of 2 is used for every calculator.
          int iOversampling = 2;

          _panTompkinsCalculators.Add(
            new PanTompkinsCalculator(iSamplingRate, iOversampling, _param));
        }
      }
    }

    public override void Reset()
    {
    }

    /// <summary>
    /// Calculators are disposed but the list keeps them, so the instance should not process after
    /// disposal.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (_panTompkinsCalculators != null)
      {
        foreach (var pt in _panTompkinsCalculators)
        {
          pt.Dispose();
        }
      }

      base.Dispose(disposing);
    }

    protected override void _InfoChanged(object sender, InfoChangedEventArgs e)
    {
      if (e.InfoType == InfoTypes.TransformationInfo)
      {
        _transformation = e.Info as Transformation;

        try
        {
          _logger.Debug($"Pan Tompkins parameters used: {_transformation.Parameters}");

          // The expected order is visualization; bin length; upper threshold; lower threshold;
          // median count; artifact factor; RR count, e.g. "HR;200;0.5;0.15;30;10;8".
          var installSettings = _transformation.Parameters.Split(';');

          if (installSettings.Length != 7)
          {
            _SetDefaultParam();
          }
          else
          {
            // A first field other than HR or R-R leaves the previous visualization in place rather
            // than the default.
            if (installSettings[0].Equals("HR", StringComparison.OrdinalIgnoreCase))
            {
              _param.Visualization = HRVisualization.HR;
            }
            else if (installSettings[0].Equals("R-R", StringComparison.OrdinalIgnoreCase))
            {
              _param.Visualization = HRVisualization.RR;
            }

            // Invariant culture means numbers parse the same on every machine, e.g. "0.5" with a
            // decimal point.
            if (!int.TryParse(installSettings[1], System.Globalization.NumberStyles.Integer, System.Globalization.NumberFormatInfo.InvariantInfo, out int newIntValue))
            {
              _param.BinLength = _defaultBinLength;
            }
            else
            {
              _param.BinLength = newIntValue;
            }

            if (!double.TryParse(installSettings[2], System.Globalization.NumberStyles.Number, System.Globalization.NumberFormatInfo.InvariantInfo, out double newValue))
            {
              _param.UpperThreshold = _defaultUpperThreshold;
            }
            else
            {
              _param.UpperThreshold = newValue;
            }

            if (!double.TryParse(installSettings[3], System.Globalization.NumberStyles.Number, System.Globalization.NumberFormatInfo.InvariantInfo, out newValue))
            {
              _param.LowerThreshold = _defaultLowerThreshold;
            }
            else
            {
              _param.LowerThreshold = newValue;
            }

            if (!int.TryParse(installSettings[4], System.Globalization.NumberStyles.Integer, System.Globalization.NumberFormatInfo.InvariantInfo, out newIntValue))
            {
              _param.MedianCount = _defaultMedianCount;
            }
            else
            {
              _param.MedianCount = newIntValue;
            }

            if (!int.TryParse(installSettings[5], System.Globalization.NumberStyles.Integer, System.Globalization.NumberFormatInfo.InvariantInfo, out newIntValue))
            {
              _param.ArtifactFactor = _defaultArtifactFactor;
            }
            else
            {
              _param.ArtifactFactor = newIntValue;
            }

            if (!int.TryParse(installSettings[6], System.Globalization.NumberStyles.Integer, System.Globalization.NumberFormatInfo.InvariantInfo, out newIntValue))
            {
              _param.RRCount = _defaultRRCount;
            }
            else
            {
              _param.RRCount = newIntValue;
            }
          }
        }
        catch (Exception ex)
        {
          // Reached when, for instance, the info is not a Transformation or it has no parameter
          // string; all settings revert to defaults.
          _SetDefaultParam();
          _logger.Error($"Unable to obtain parameters from CfgTransformation table", ex);
        }
      }
    }


    /// <summary>
    /// Restores all seven settings; used at construction and whenever the parameter string has the
    /// wrong field count.
    /// </summary>
    private void _SetDefaultParam()
    {
      _param.Visualization = _defaultVisualization;
      _param.BinLength = _defaultBinLength;
      _param.UpperThreshold = _defaultUpperThreshold;
      _param.LowerThreshold = _defaultLowerThreshold;
      _param.MedianCount = _defaultMedianCount;
      _param.ArtifactFactor = _defaultArtifactFactor;
      _param.RRCount = _defaultRRCount;
    }


    protected override log4net.ILog _GetLogger()
    {
      return _logger;
    }
  }
}
