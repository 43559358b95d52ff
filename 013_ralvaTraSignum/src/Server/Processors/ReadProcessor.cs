/*
 * Pulls stored signal data for a requested time window from an IDataAccess and returns it as an
 * ordered packet array. The array holds a label info packet on the first pull, then queued info
 * packets, then time packets read one segment at a time, then at most one issue packet. Pull
 * aligns the window to whole seconds and calls _ReadUntilBreak in a loop. That method limits each
 * read to the current segment's end, filters labels for the overview montage, and converts storage
 * packets, verifying them when the data access supports it. _InfoChanged fills the queue that the
 * next Pull empties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using Toolbox.Utils;
using System.Xml.Serialization;
using static ralvaTra.Signum.Data.ContextTypes;
using ralvaTra.Signum.Data.Processors;
using log4net;
using ralvaTra.Signum.Server.Packets;
using ralvaTra.Signum.Server.Calc;
using Toolbox.PellaNix.ICA;

namespace ralvaTra.Signum.Server.Processors
{
  public class ReadProcessor : AProcessor, IDataAccessProcessor
  {
    private static log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(ReadProcessor));
    protected IDataAccess _dataAccess;
    private Montage _montage;
    /// <summary>
    /// Held copy of the labels, used for overview-montage filtering. While it is null, Pull clones
    /// the data access labels and sends them as the first packet.
    /// </summary>
    private LabelCollection _labelCollection;

    /// <summary>
    /// When true, storage packets from the data access are returned unchanged, with no verification
    /// and no conversion to DataPacket.
    /// </summary>
    public bool ProvideStoragePackets { get; set; }

    /// <summary>
    /// Info packets queued by _InfoChanged; the next Pull puts them ahead of its data and then
    /// clears the list.
    /// </summary>
    List<IPacket> _infoToSend = new List<IPacket>();

    public ReadProcessor()
    {
      this._preProcessDefault = "";
    }

    public override IPacket[] Pull(DateTime startTmp, TimeSpan durationTmp, TimeSpan leftmargin, TimeSpan delay)
    {
      try
      {
        var retPackets = new List<IPacket>();
        var issues = new List<IPacket>();

        DateTime start;
        TimeSpan duration;

        this._AddMargin(startTmp, durationTmp, leftmargin, delay, out start, out duration);

        int iLastSegment;
        Boolean bIsSameRecord;
        // If start lies outside recorded data, the window moves to the next segment's start and
        // keeps its end. For example, start 10:00:05 with 20 s and a next segment at 10:00:15
        // becomes 10:00:15 with 10 s. With no next segment, the result is empty.
        this._Segments.GetLastSegment(start, out iLastSegment, out bIsSameRecord);

        if (!bIsSameRecord)
        {
          if (_dataAccess.Segments.Count() > iLastSegment + 1)
          {
            DateTime newSegmentStart = this._Segments.GetStartTime(iLastSegment + 1);
            duration = (start + duration) - newSegmentStart;
            start = newSegmentStart;
          }
          else
            return retPackets.ToArray();
        }

        //Synchronized info is sent first.
        if (_labelCollection == null)
        {
          _labelCollection = _dataAccess.Labels.Clone() as LabelCollection;
          retPackets.Add(new InfoPacket(_labelCollection));
        }
        if (_infoToSend.Count > 0)
        {
          retPackets.AddRange(_infoToSend.ToArray());
          _infoToSend.Clear();
        }

        // Reads begin on a whole second. For example, 12:00:03.250 becomes 12:00:03.000, and the
        // 250 ms added here is trimmed from the first data packet further down.
        DateTime timestampNextMillisecond = start.AddMilliseconds(-start.Millisecond);

        TimeSpan nextPacketDuration = duration + TimeSpan.FromMilliseconds(start.Millisecond);
        // The duration is extended by the same milliseconds and rounded up. For example, 4.5 s
        // from .250 gives 4.75 s, read as 5 s.
        nextPacketDuration = Tools.FromSeconds(Math.Ceiling(nextPacketDuration.TotalSeconds));

        while (nextPacketDuration.TotalSeconds > 0)
        {
          ITimePacket dataPacket;
          IssuePacket issue;

          // The loop stops when no segment or time is left, when the montage matches no labels, or
          // when Step returns a MinValue or MaxValue timestamp.
          if (!this._ReadUntilBreak(timestampNextMillisecond, nextPacketDuration, out dataPacket, out issue))
            break;

          // A read that yields no time packet ends the loop without adding to the result.
          if (dataPacket == null)
            break;

          retPackets.Add(dataPacket);
          if(issue != null)
            issues.Add(issue);

          nextPacketDuration -= dataPacket.Duration;
          // Step is given the packet's duration rounded to the nearest whole second, since Floor(x
          // + 0.5) rounds 2.6 s to 3 s.
          timestampNextMillisecond = this._Segments.Step(dataPacket.Timestamp, Tools.FromSeconds(Math.Floor(dataPacket.Duration.TotalSeconds+0.5)));
          if(timestampNextMillisecond == DateTime.MinValue || timestampNextMillisecond == DateTime.MaxValue)
            break;
        }

        if (retPackets == null || retPackets.Count == 0)
        {
          _logger.Debug(string.Format("No packets were read at {0}", start.ToString()));
          return new IPacket[0];
        }

        DataPacket firstData = retPackets.OfType<DataPacket>().FirstOrDefault();
        if (firstData != null)
        {
          // LeftMargin records how far the caller's own start lies from the start actually read.
          firstData.LeftMargin = startTmp - start;
          firstData.Trim(TimeSpan.FromMilliseconds(start.Millisecond).TotalSeconds, 0.0);

          DataPacket lastDataPacket = retPackets.Last() as DataPacket;
          TimeSpan alreadyReadDuration = TimeSpan.Zero;
          foreach (var oPacket in retPackets.OfType<DataPacket>())
            alreadyReadDuration = alreadyReadDuration.Add(oPacket.Duration);
          // diff is the summed data packet duration, taken after the first packet's trim, minus
          // the requested duration. It is trimmed off the last packet unless that packet's first
          // series is Transformation.
          TimeSpan diff = alreadyReadDuration - duration;
          if (lastDataPacket.Count > 0 && lastDataPacket[0].SeriesDescriptionId != SeriesDescriptions.Transformation)
            lastDataPacket.Trim(0, diff.TotalSeconds);
        }

        if(issues.Count > 0)
        {
          // Only the first issue gathered during this pull is returned.
          retPackets.Add(issues.First());
        }

        return retPackets.ToArray();
      }
      catch (Exception ex)
      {
        _logger.Error(ex);
        // The error is logged and rethrown with its stack trace kept.
        throw;
      }
    }

    /// <summary>
    /// Reads one packet from start up to the end of its segment, capped by duration and rounded up
    /// to whole seconds. It returns false when no later segment exists, no time remains, or the
    /// overview montage matches no labels. outPacket starts as an empty DataPacket so that storage
    /// packets can be converted into it.
    /// </summary>
    protected bool _ReadUntilBreak(DateTime start, TimeSpan duration, out ITimePacket outPacket, out IssuePacket issue)
    {
      outPacket = new DataPacket();
      issue = null;
      Int32 beginSeg;
      bool bIsSameRecord;
      this._Segments.GetLastSegment(start, out beginSeg, out bIsSameRecord);
      if (!bIsSameRecord)
      {
        if (beginSeg + 1 >= this._Segments.Count())
          return false;

        beginSeg++;
        start = this._Segments.GetStartTime(beginSeg);
      }

      TimeSpan allowedDuration = this._Segments.GetEndTime(start) - start;
      TimeSpan nextPacketDuration = (duration > allowedDuration) ? allowedDuration : duration;
      // Rounding up can pass the segment end. For example, 2.3 s allowed becomes 3 s.
      nextPacketDuration = TimeSpan.FromSeconds(Math.Ceiling(nextPacketDuration.TotalSeconds));

      // After the ceiling, a value below one second means zero or negative time was left in the
      // segment.
      if (nextPacketDuration.TotalSeconds < 1)
        return false;

      List<Label> requestedLabels = new List<Label>();

      // Only the overview montage narrows the label list. Otherwise an empty array goes to Read.
      if (this._montage != null && this._montage.DisplayId == MontageTypeId.OverviewMontage)
      {
        List<string> requestedLabelNames = this._montage.AllLabels.ToList();

        if (_labelCollection == null)
        {
          _labelCollection = _dataAccess.Labels.Clone() as LabelCollection;
        }

        foreach (var labelName in requestedLabelNames)
        {
          var label = _labelCollection.FirstOrDefault(x => {
            return x.Name.ToLower() == labelName.ToLower();
          }
          );

          // Names are matched ignoring case, and a montage entry named "ref" is never requested.
          if (label != null && labelName.ToLower() != "ref")
          {
            requestedLabels.Add(label);
          }
        }

        if (requestedLabels.Count == 0)
        {
          return false;
        }
      }
      
      
      
      IPacket packet;
      this._dataAccess.Read(start, nextPacketDuration.TotalSeconds, requestedLabels.ToArray(), out packet);

      var sPackage = packet as StoragePacket;
      if (sPackage != null && !this.ProvideStoragePackets)
      {
        try
        {
            var iDataAccess2 = _dataAccess as IDataAccess2;
            // Verification is tied to the start of the segment being read. A failed check adds an
            // alert issue but keeps the data. An exception during verification is only logged, and
            // conversion still proceeds.
            if (iDataAccess2 != null &&  iDataAccess2.HasExamDataVerificationInfo(this._Segments.GetStartTime(beginSeg)))
            {
                var toVerify = packet as StoragePacket;
                double dPercentBad;
                if (!iDataAccess2.VerifyExamDataIntegrity(toVerify, out dPercentBad))
                {
                    _logger.Error(string.Format("Data verification failed starting at {0}", toVerify.Timestamp));
                    issue = new IssuePacket(new IssuePacketHeader(IssueStatus.Alert, "ErrorString", string.Format("Data verification failed starting at {0}", toVerify.Timestamp)));
                }
            }
        }
        catch(Exception e)
        {
            _logger.Error("Failed to start verifiation", e);
        }
        
        DataPacketUnsafe.FromStoragePacket(outPacket as DataPacket, sPackage);
      }
      else
      {
        // A packet that is not an ITimePacket yields null here, which ends the loop in Pull.
        outPacket = packet as ITimePacket;
      }

      return true;
    }

    #region private methods --------------------------------------------------------------------------------------------------------

    /// <summary>The reader is the source of the chain: its packets come from Pull, pushed packets pass through.</summary>
    protected override bool _Process(IPacket packetIn, out IPacket[] packetsOut)
    {
      packetsOut = new IPacket[] { packetIn };
      return true;
    }

    protected override ILog _GetLogger()
    {
      return _logger;
    }

    public override void Reset()
    {
    }

    protected override void _InfoChanged(object sender, InfoChangedEventArgs e)
    {
      // The montage is kept for label filtering in _ReadUntilBreak, and each of the three info
      // kinds is forwarded unchanged on the next Pull.
      if (e.InfoType == InfoTypes.MontageInfo)
      {
        _montage = e.Info as Montage;
        _infoToSend.Add(new InfoPacket(e.Info));
      }
      if (e.InfoType == InfoTypes.LabelCollectionInfo)
      {
        var labelCollection = e.Info as LabelCollection;
        _labelCollection = labelCollection.Clone() as LabelCollection;
        _infoToSend.Add(new InfoPacket(e.Info));
      }
      if(e.InfoType == InfoTypes.AllChannelInfo)
      {
        _infoToSend.Add(new InfoPacket(e.Info));
      }
    }
    #endregion private methods -----------------------------------------------------------------------------------------------------

    public IDataAccess DataAccess
    {
      set
      {
        _dataAccess = value;
      }
    }

    protected override void Dispose(bool disposing)
    {
      try
      {
        base.Dispose(disposing);
      }
      catch { }
      finally
      {
        // The data access reference is dropped even if base disposal throws; exceptions from base
        // disposal are discarded.
        this._dataAccess = null;
      }
    }
  }

}
