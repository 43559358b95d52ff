/*
 * Filter processor for live data that regenerates its filters when the recording command, the
 * channel filter set, the amplifier setup or the montage changes, and deblocks on command. Filters
 * are regenerated from those changes only once both a channel control and a montage are known,
 * except a changed recording command, which regenerates at once. It uses no left margin and a
 * short fixed delay.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;

using ralvaTra.Patient.Extensions;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;

using log4net;

using Toolbox.Utils;

namespace ralvaTra.Signum.Server.Processors
{
  public class LiveFilterProcessor : FilterProcessor
  {
    private RecordingCommand _recordingCommand;

    public LiveFilterProcessor()
      : this(true, false)
    {
    }

    public LiveFilterProcessor(bool useInfoPackets = true, bool applyAveraging = false)
      : base(useInfoPackets, applyAveraging)
    {
      // Forces averaging off whatever the constructor argument was.
      _applyAveraging = false;
      LeftMargin = Tools.FromSeconds(0);
      Delay = Tools.FromSeconds(0.125); // 4 filtering steps during 500 ms
    }

    protected override void _OnNewInfo(IInfoBase info)
    {
      bool bFilteringChanged = false;

      if (info.InfoType == InfoTypes.RecorderCommandInfo)
      {
        RecordingCommandInfo inf = info as RecordingCommandInfo;
        // An identical command returns before the deblock check, so filters are not rebuilt
        // needlessly.
        if (_recordingCommand.Equals(inf.RecordingCommand))
        {
          // no change
          return;
        }

        _recordingCommand = inf.RecordingCommand;

        // This path rebuilds with the current montage without checking that a channel control has
        // arrived.
        _GenerateFilters(_montage);
      }
      else if (info.InfoType == InfoTypes.AllChannelInfo)
      {
        AllChannelControl acc = info as AllChannelControl;
        // The first channel control is always taken; later ones are ignored when their filter list
        // matches in order.
        if (_acc != null && _acc.Filters.SequenceEqual(acc.Filters))
        {
          return;
        }

        _acc = acc;
        bFilteringChanged = true;
      }
      else if (info.InfoType == InfoTypes.AmplifierSetup)
      {
        bFilteringChanged = true;
      }

      // This second chain runs for every info, but only montage and label infos match it.
      if (info.InfoType == InfoTypes.MontageInfo)
      {
        Montage montage = info as Montage;
        if (montage.Equals(_montage))
        {
          return;
        }

        _montage = montage;
        bFilteringChanged = true;
      }
      else if (info.InfoType == InfoTypes.LabelInfo)
      {
        _labelCollection = info as LabelCollection;
      }

      // Both a channel control and a montage are needed before filters can be generated.
      if (bFilteringChanged && _acc != null && _montage != null)
      {
        _GenerateFilters(_montage);
      }

      if (info.InfoType == InfoTypes.DeblockCommand)
      {
        _Deblock();
      }
    }

    protected override FilterSingleChannel _ConstructFilterChannel()
    {
      return new FilterSingleChannel();
    }

    /// <summary>
    /// Left empty so filter state carries over between live packets.
    /// </summary>
    protected override void _CheckAndResetFiltersAfterProcessing()
    {
    }
  }
}
