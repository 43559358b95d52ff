/*
 * Reads and writes EDF/EDF+ recordings through the base data-access pipeline, storing samples as
 * 16-bit integers. Opening a file loads its header and segments. Labels, channel descriptions, the
 * as-recorded montage, and events are then built from that header. The events merge EDF
 * annotations with Trackit .tvx/.tev events and with impedance events computed from the signal.
 * Reads fetch whole data records and trim them to the requested window. Writing runs in a fixed
 * order: _CreateHeader writes the header and fixes the Annotations channel index, _PrepareEvents
 * queues events, _PostReadPreWrite encodes them into that channel per data record, and
 * _OnDequeueBuffer appends data-record frames.
 */
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Annotation;
using ralvaTra.Signum.Data.Packets;
using ralvaTra.Signum.Data.Streams;
using ralvaTra.Signum.FileFormats.EDF.DC.Helpers;
using ralvaTra.Signum.FileFormats.EDF.Trackit;
using log4net;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Toolbox.PellaNix;
using Toolbox.PellaNix.SignalProc;
using Toolbox.Utils;
using Toolbox.Utils.ExtensionMethods;
using Toolbox.Utils.IO;

namespace ralvaTra.Signum.FileFormats.EDF
{
  /// <summary>
  /// EDF-backed data access; the file, its stream and the event-id store are opened together and
  /// released together in Close.
  /// </summary>
  public class EdfDataAccess : ADataAccessBase
  {
    /// <summary>
    /// Version field written at the start of every header this class creates.
    /// </summary>
    public const long EdfVersionNumber = 0;
    /// <summary>
    /// Data record duration in seconds for written files; the header's record count and
    /// samples-per-record are both derived from it.
    /// </summary>
    private const int _defaultDataRecordLength = 1;
    /// <summary>
    /// Test-signal current handed to the impedance calculator when impedance events are derived
    /// from the signal.
    /// </summary>
    private const double _trackitImpedanceTestSignalCurrentµApp = 0.1;

    protected FileStream _stream;
    protected EdfFile _edfFile;
    private EventIdDictionary _eventIds;

    /// <summary>
    /// Position of the Annotations series within write packets; it stays -1 until _CreateHeader
    /// sets it, and later write steps throw if a packet disagrees with it.
    /// </summary>
    private int _indexOfAnnotationsChannel = -1;
    /// <summary>
    /// Events waiting to be encoded as annotations; _PrepareEvents fills it and _CreateAnnotations
    /// drains it across packets, so events that did not fit carry over to later data records.
    /// </summary>
    private Queue<EventMarker> _remainingEvents = new Queue<EventMarker>();

    /// <summary>
    /// Cached as-recorded montage; it is built on first request and cleared by Close.
    /// </summary>
    private AsRecordedMontageCollection _collection;

    /// <summary>
    /// Set in _CreateHeader from application settings; when true, no Annotations channel is added
    /// and no events are encoded.
    /// </summary>
    private bool _disableAnnotations;
    /// <summary>
    /// Forces the EDF+C (continuous) header type even when the exam has gaps.
    /// </summary>
    protected bool _onlyEDFC;

    public EdfDataAccess()
    {
    }

    public void SetOnlyEDFC()
    {
      _onlyEDFC = true;
    }

    /// <summary>
    /// Lets the base resolve the final path, then creates the EDF file there and an event-id store
    /// keyed on the same path; the returned path is the one the EDF file reports.
    /// </summary>
    protected override string _Create(Guid examId, string createByUser, string path, FileOptions? fileOptions, bool overwrite)
    {
      path = base._Create(examId, createByUser, path, fileOptions, overwrite);

      _edfFile = new EdfFile();
      _edfFile.New(path, overwrite, fileOptions);
      _eventIds = new EventIdDictionary(path);

      return _edfFile.FilePath;
    }

    /// <summary>
    /// Opens the file read-only with ReadWrite sharing, so a process still writing the file does
    /// not block reading it. Returns false when EdfFile.Open fails, when no segment exists, or when
    /// any exception is thrown; the exception is logged instead of rethrown.
    /// </summary>
    protected override bool _Open(Guid examId, string path, bool readOnly, FileOptions? fileOptions = null)
    {
      try
      {
        _edfFile = new EdfFile();

        // A custom buffer size of 8192 bytes is used only when explicit file options must be
        // passed to the stream.
        if (fileOptions != null)
          _stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 8192, fileOptions.Value);
        else
          _stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);

        var success = _edfFile.Open(_stream, Config);

        if (success)
        {
          _edfFile.LoadInfo();

          // Validate data
          for (int i = 0; i < Segments.Count; i++)
          {
            var segment = Segments[i];
          }

          // At least one segment must exist!
          if (Segments == null || Segments.Count == 0)
            success = false;
        }

        _eventIds = new EventIdDictionary(path);

        return success;
      }
      catch (Exception x)
      {
        _logger.Error("Open Error", x);
        return false;
      }
    }


    /// <summary>
    /// Looks for a .tvx events file first and returns its events if one exists, otherwise a .tev
    /// file; with neither present, the result is empty. A file that is found but cannot be opened
    /// raises an exception. Each event time is mapped to recording time and gets zero duration.
    /// </summary>
    protected static IEnumerable<EventMarker> _GetTrackitEvents(string edfPath, VideoSyncInfo vsi, DateTime recordingStart)
    {
      string filePath;

      filePath = _GetTvxFilePath(edfPath);
      if (!String.IsNullOrEmpty(filePath))
      {
        using (var trackitTvx = new TvxFile(filePath))
        {
          if (trackitTvx.Open())
          {
            return from TvxEvent e in trackitTvx.Events
                   select new EventMarker(_PCToFENVEZATime(vsi, recordingStart, e.EventTime), TimeSpan.Zero, _GetTrackitEventType(e.EventTypeKey), e.EventTypeText);
          }
          else
            throw new Exception("Failed to open Trackit events file!");

        }
      }

      filePath = _GetTevFilePath(edfPath);
      if (!String.IsNullOrEmpty(filePath))
      {
        using (var trackitTev = new TevFile(filePath))
        {
          if (trackitTev.Open())
          {
            return from e in trackitTev.Events
                   select new EventMarker(
                       _PCToFENVEZATime(vsi, recordingStart, e.EventTime),
                       TimeSpan.Zero,
                       _GetTrackitEventType(e.EventTypeKey),
                       e.EventTypeText);
          }
          else
            throw new Exception("Failed to open Trackit events file!");

        }
      }

      return new EventMarker[0];

    }

    /// <summary>
    /// Maps a Trackit event key to an event type id. PatientEvent and ExternalEvent both become
    /// PatientEvent, and any key not listed falls through to a plain Annotation.
    /// </summary>
    private static Guid _GetTrackitEventType(ushort eventTypeKey)
    {
      switch ((TvxConstants.TvxEventListKey)eventTypeKey)
      {
        case TvxConstants.TvxEventListKey.StopRecording:
          return EventTypes.RecordingStop;

        case TvxConstants.TvxEventListKey.StartRecording:
          return EventTypes.RecordingStart;

        case TvxConstants.TvxEventListKey.HostOn:
          return EventTypes.HostOn;

        case TvxConstants.TvxEventListKey.HostOff:
          return EventTypes.HostOff;

        case TvxConstants.TvxEventListKey.PatientEvent:
        case TvxConstants.TvxEventListKey.ExternalEvent:
          return EventTypes.PatientEvent;

        case TvxConstants.TvxEventListKey.ImpCheckMode:
          return EventTypes.ImpedanceCheckMode;

        case TvxConstants.TvxEventListKey.NormalMode:
          return EventTypes.NormalMode;
        case TvxConstants.TvxEventListKey.TrackitDisconnect:
          return EventTypes.Disconnected;

        case TvxConstants.TvxEventListKey.OKBattery:
          return EventTypes.OKBattery;
      }

      return EventTypes.Annotation;
    }

    private static string _GetTevFilePath(string edfPath)
    {
      return _GetEventsFilePath(edfPath, ".tev");
    }

    private static string _GetTvxFilePath(string edfPath)
    {
      // The pattern places a wildcard before the extension, so any file in the same folder whose
      // name starts with the EDF base name and ends in .tvx matches. The .tev lookup has no
      // wildcard and matches only the exact base name.
      return _GetEventsFilePath(edfPath, "*.tvx");
    }

    /// <summary>
    /// Returns the first file matching the EDF base name plus the given suffix in the EDF file's
    /// folder, or an empty string when none matches. Callers treat the empty string as "no events
    /// file".
    /// </summary>
    private static string _GetEventsFilePath(string edfPath, string ext)
    {
      // Find file
      string dir = Path.GetDirectoryName(edfPath);
      string path = Path.GetFileNameWithoutExtension(edfPath) + ext;

      string[] files = Directory.GetFiles(dir, path);

      if (files.Count() > 0)
      {
        return files.First();
      }
      return String.Empty;
    }

    /// <summary>
    /// Converts a PC clock time to recording time through the video sync info when one is given,
    /// then clamps to the recording start. For example, a converted 09:59:58 with a recording start
    /// of 10:00:00 becomes 10:00:00.
    /// </summary>
    private static DateTime _PCToFENVEZATime(VideoSyncInfo vsi, DateTime recordingStart, DateTime pcTime)
    {
      var fenvezaTime = pcTime;
      if (vsi != null)
        fenvezaTime = vsi.PCToFENVEZATime(pcTime);
      if (fenvezaTime < recordingStart)
        fenvezaTime = recordingStart;
      return fenvezaTime;
    }

    protected override AsRecordedAmplifierSetupCollection _OnReadAmplifierSetups()
    {
      return null;
    }

    /// <summary>
    /// Builds one description per signal, excluding the annotations signal, from the header arrays
    /// indexed by signal. The sampling rate is cast to an integer numerator over 1, so a fractional
    /// rate loses its fraction. Errors are logged and rethrown.
    /// </summary>
    private ChannelDescriptions _CreateDescriptions()
    {
      try
      {
        var descriptions = new ChannelDescriptions();
        var header = _edfFile.Header;

        for (int i = 0; i < header.NumberOfSignalsInDataRecordExcludingAnnotations; i++)
        {
          var description = new ChannelDescription()
          {
            HardwareChannel = i,
            ChannelIndex = (short)i,
            DatasourceId = DatasourceTypes.RawData,
            Offset = header.Offset[i],
            Resolution = header.Resolution[i],
            DataType = DataType.FullName,
            SamplingRate = new SamplingRate() { Numerator = (int)header.GetSamplingRate(i), Denominator = 1 },
            TransducerType = header.Transducers[i],
            Name = header.ActiveLabelNames[i],
            LabelType = header.LabelTypes[i],
            TraceName = header.TraceName[i],
            PhysicalDimension = header.PhysicalDimensions[i],
            On = true,
            SeriesDescriptionId = EdfHelper.SeriesDescriptionFromString(header.LabelTypes[i])
          };

          descriptions.Add(description);
        }

        return descriptions;
      }
      catch (Exception x)
      {
        _logger.Error(x);
        throw;
      }
    }

    /// <summary>
    /// Releases the EDF file, then the underlying stream, then the event-id store, and drops the
    /// cached labels and montage so a later open rebuilds them. Per-channel high-pass filters from
    /// writing are disposed here.
    /// </summary>
    public override void Close()
    {
      try
      {
        if (null != _edfFile)
        {
          _edfFile.Close();
          _edfFile = null;
        }

        if (null != _stream)
        {
          _stream.Close();
          _stream = null;
        }

        if (null != _eventIds)
        {
          _eventIds.Close();
          _eventIds = null;
        }

        _labels = null;
        _collection = null;

        if (_highpassFilter != null)
          foreach (var f in _highpassFilter)
          {
            if (f.Value != null)
              f.Value.Dispose();
          }

      }
      catch (Exception x)
      {
        _logger.Error(x);
        throw;
      }
    }

    /// <summary>
    /// Builds labels from the active names, skipping the signal named exactly "Annotations". A name
    /// found in the default settings uses the configured label. Otherwise a label is made from the
    /// channel's label type, with a generated series description when settings have none.
    /// </summary>
    protected override LabelCollection _ReadLabels()
    {
      var newLabels = new LabelCollection();
      var helper = new DefaultSettingsHelper(Config);
      for (int i = 0; i < _edfFile.Header.ActiveLabelNames.Length; i++)
      {
        if (_edfFile.Header.ActiveLabelNames[i] == "Annotations")
        {
          continue; // skip annotations in label collection
        }

        Label label;
        if (!helper.TryGetLabel(_edfFile.Header.ActiveLabelNames[i], out label))
        {
          var labelType = _edfFile.Header.LabelTypes[i];
          var seriesDescriptionId = EdfHelper.SeriesDescriptionFromString(_edfFile.Header.LabelTypes[i]);

          SeriesDescription seriesDescription;

          if (!helper.TryGetSeriesDescription(seriesDescriptionId, out seriesDescription))
          {
            seriesDescription = new SeriesDescription(seriesDescriptionId, EdfHelper.StringFromSeriesDescription(seriesDescriptionId));
          }

          label = new Label(_edfFile.Header.ActiveLabelNames[i], seriesDescription, null);
        }

        newLabels.Add(label);

      }

      // Reference names become extra labels only when they are non-blank, not "Ref" or "Gnd", and
      // not already present under a case-insensitive comparison. The label type is taken from the
      // same channel index as the reference.
      for (int i = 0; i < _edfFile.Header.ReferenceLabelNames.Length; i++)
      {
        var refLabel = _edfFile.Header.ReferenceLabelNames[i];
        if (!string.IsNullOrWhiteSpace(refLabel) && refLabel != "Ref" && refLabel != "Gnd" && newLabels.Count(l => l.Name.EqualsOrdinalIgnoreCase(refLabel)) == 0)
        {
          Label label;
          if (helper.TryGetLabel(refLabel, out label) == false)
          {
            var labelType = _edfFile.Header.LabelTypes[i];
            var seriesDescriptionId = EdfHelper.SeriesDescriptionFromString(_edfFile.Header.LabelTypes[i]);

            SeriesDescription seriesDescription;

            if (!helper.TryGetSeriesDescription(seriesDescriptionId, out seriesDescription))
            {
              seriesDescription = new SeriesDescription(seriesDescriptionId, EdfHelper.StringFromSeriesDescription(seriesDescriptionId));
            }

            label = new Label(refLabel, seriesDescription, null);
          }

          newLabels.Add(label);
        }
      }

      return newLabels;
    }

    /// <summary>
    /// Only storage packets are written. They are queued and the base dequeue step is triggered;
    /// other packet types are dropped without error.
    /// </summary>
    protected override void _OnWrite(IPacket packet)
    {
      if (packet.PacketType == PacketTypes.StoragePacket)
      {
        var storagePacket = packet as StoragePacket;
        _buffer.Enqueue(storagePacket);
        _DequeueBuffer(false);
      }
    }

    public override void Append(IPacket packet)
    {
      throw new NotImplementedException();
    }

    /// <summary>
    /// The label filter is not applied: every non-annotation channel is read.
    /// </summary>
    protected override void _Read(DateTime dateTime, double duration, Label[] labels, out IPacket packet)
    {
      _Read(dateTime, duration, out packet);
    }

    public override IPacket ReadMatrix(DateTime timestamp, Guid seriesDescriptionId)
    {
      throw new NotImplementedException();
    }

    public override void WriteInfo(DateTime createDateTime, ralvaTra.Patient.Extensions.IInfoBase settings)
    {
    }

    public override void DeleteInfo(ralvaTra.Patient.Extensions.IInfoBase settings)
    {
    }

    protected override ralvaTra.Patient.Extensions.IInfoBase _ReadExamInfo()
    {
      return _edfFile.Exam;
    }

    protected override ralvaTra.Patient.Extensions.IInfoBase _ReadPatientInfo()
    {
      return _edfFile.Patient;
    }

    protected override ralvaTra.Patient.Extensions.IInfoBase _ReadVisitInfo()
    {
      return new ralvaTra.Patient.Extensions.VisitInfo();
    }

    protected override VideoSyncInfo _ReadVideoSyncInfo(VideoStreamType streamType)
    {
      return _ReadVideoSyncInfo(true);
    }

    /// <summary>
    /// Every segment receives the same ChannelDescriptions instance, because Enumerable.Repeat
    /// yields one reference repeatedly.
    /// </summary>
    protected override ralvaTra.Patient.Extensions.IInfoBase _ReadChannelDescriptionsInfo()
    {
      return new ChannelsDescriptions(Enumerable.Repeat(_CreateDescriptions(), Segments.Count));
    }

    protected override ralvaTra.Patient.Extensions.IInfoBase _ReadEvents()
    {
      // The Union removes duplicates according to EventMarker equality, and sorting happens before
      // impedance events are appended. Those impedance events are therefore added at the end, not
      // in time order.
      var events = _edfFile.RefreshEvents().Union(_GetTrackitEvents(FilePath, _ReadVideoSyncInfo(false), _edfFile.Header.RecordingStart)).OrderBy(o => o.StartTime).ToList();
      // Impedance extraction needs the ImpedanceCheckMode and NormalMode markers, so it must run
      // before NormalMode events are removed below.
      events.AddRange(_ExtractImpedanceData(events));

      foreach (var evt in events)
        _eventIds.SetEventId(evt);

      // Ids are assigned from the persisted store first. Only the collisions left afterwards get
      // fresh, unpersisted ids.
      _ResolveDuplicateEventIds(events);

      #region Remove HostOn/HostOff events
      var eventtypesToRemove = new List<Guid>(new Guid[]
        {
          EventTypes.HostOn, EventTypes.HostOff, EventTypes.NormalMode, EventTypes.Disconnected, EventTypes.AmplifierReconnected
        }
      );
      //hardcode this at the moment
      if (!System.IO.File.Exists(@"IncludeHostOnHostOffTrackitEvents"))
      {
        events.RemoveAll(x => eventtypesToRemove.Contains(x.EventTypeId));
      }
      #endregion
      return new EventCollection(events, false);
    }

    /// <summary>
    /// Pairs each ImpedanceCheckMode with the next NormalMode to find impedance windows. Each
    /// window's end and length are recorded: check at 10:00:00 and normal at 10:00:30 give a time
    /// point of 10:00:30 and 30 s. A second check before the NormalMode moves the window start. For
    /// each window, a stretch of signal just before its end is read and fed to the impedance
    /// calculator, yielding one Impedance event.
    /// </summary>
    private EventMarker[] _ExtractImpedanceData(List<EventMarker> events)
    {
      var impedanceEvents = new List<EventMarker>();
      bool isWithinImpReportTimePoint = false;

      var impModeTimePoints = new List<DateTime>();
      var impDurations = new List<TimeSpan>();
      int lastImpModeTimePoint = 0;
      for (int i = 0; i < events.Count; i++)
      {
        if (isWithinImpReportTimePoint)
        {
          if (events[i].EventTypeId == EventTypes.NormalMode)
          {
            isWithinImpReportTimePoint = false;
            impModeTimePoints.Add(events[i].StartTime);
            impDurations.Add((events[i].StartTime - events[lastImpModeTimePoint].StartTime));
          }
        }

        if (events[i].EventTypeId == EventTypes.ImpedanceCheckMode)
        {
          isWithinImpReportTimePoint = true;
          lastImpModeTimePoint = i;
        }
      }

      // cnt indexes impDurations alongside impModeTimePoints, so it is advanced on every path,
      // including skips and caught exceptions.
      int cnt = 0;
      //Now we should have a list of all start of the impedance measurements
      foreach (var imp in impModeTimePoints)
      {
        try
        {
          if (impDurations[cnt] < TimeSpan.FromSeconds(5)) //if duration is less than 5 seconds, ignore
          {
            _logger.Error("Impedance interval shorter than 5 seconds, skipping event");
            cnt++;
            continue;
          }
          IPacket readPacket;
          ImpedanceResults impRes = new ImpedanceResults();
          ImpedanceCalculator calc = new ImpedanceCalculator(_trackitImpedanceTestSignalCurrentµApp, 0, 10, false, false);
          var edfheaderinfo = new EDFInfo();
          edfheaderinfo.Initialize();
          // A scratch EDF header describing this file's channels is built only to configure the
          // calculator's channel count and maximum sampling rate.
          edfheaderinfo.ConfigureHeader(_edfFile.ChannelCount, "", "", "0", "");

          int smallestsamplecountinchannel = int.MaxValue;
          for (int i = 0; i < edfheaderinfo.ChannelCount; i++)
          {
            // Channels with a positive per-record sample count use it and track the smallest
            // count. Channels without one fall back to the file's maximum sampling rate.
            if (_edfFile.Header.SampleCount != null && _edfFile.Header.SampleCount[i] > 0)
            {
              edfheaderinfo.ConfigureChannel(i, "", "", _edfFile.Header.SampleCount[i], true, "AgAgCl", "uV", -5000, 5000, -32768, 32767, "HP:0Hz LP:0Hz N:0Hz");
              if (_edfFile.Header.SampleCount[i] < smallestsamplecountinchannel)
                smallestsamplecountinchannel = _edfFile.Header.SampleCount[i];
            }
            else
              edfheaderinfo.ConfigureChannel(i, "", "", (int)_edfFile.Header.MaxSamplingRate, true, "AgAgCl", "uV", -5000, 5000, -32768, 32767, "HP:0Hz LP:0Hz N:0Hz");
          }
          calc.Configure(edfheaderinfo.ChannelCount, edfheaderinfo.MaxSamplingRate);
          //The impedance value is written one second after the calculated impedance has been received. One second is equivalent to 128k external counter samples (with 128kHz)
          int repetitionIntervalInTvxSamples = calc.FENVEZASampleCountPerImpedanceValue();

          double repetitionInterval = 1f;
          if (smallestsamplecountinchannel != int.MaxValue)
          {
            // Converts the calculator's samples-per-value into seconds using the smallest
            // per-record count. For example, 256 samples with a smallest count of 128 gives 2 s
            // per value.
            repetitionInterval = ((double)repetitionIntervalInTvxSamples / ((double)smallestsamplecountinchannel));
          }
          else
            repetitionInterval = repetitionIntervalInTvxSamples / _edfFile.Header.MaxSamplingRate;

          // Starts the read the interval plus 2 s before the window end, then drops the
          // milliseconds. For example, an end of 10:00:30.400 with a 2 s interval yields 10:00:26.
          DateTime startTime = imp - TimeSpan.FromSeconds(repetitionInterval + 2);
          startTime -= TimeSpan.FromMilliseconds(startTime.Millisecond);
          if (startTime < _edfFile.Header.RecordingStart)
          {
            _logger.Error("Reading impedance test outside of file, skipping event");
            cnt++;
            continue;
          }
          else
            base.Read(startTime, repetitionInterval, this.Labels.ToArray(), out readPacket);

          var copyPacket = readPacket as StoragePacket;
          if (copyPacket.Count == 0)
          {
            _logger.Error("No data was found in impedance test area");
            cnt++;
            continue;
          }

          List<double[]> lsed = new List<double[]>();
          List<string> lsedNames = new List<string>();
          foreach (StorageSerieShort item in copyPacket)
          {
            // Only channels at the base rate are converted; lsed and lsedNames are indexed
            // alike and the calculator is configured for their count.
            if (item.SamplingRate == copyPacket.BaseSamplingRate)
            {
              var lee = new double[item.Count];
              lee.Convert(item.Samples, item.Resolution, item.Offset);
              lsed.Add(lee);
              lsedNames.Add(item.Name);
            }
          }
          // Reconfigured for the converted channel count, because lower-rate channels were left
          // out of lsed.
          calc.Configure(lsed.Count, edfheaderinfo.MaxSamplingRate);
          var em = new double[lsed.Count];
          // Feeds one multichannel sample per time step. Whenever the calculator reports a
          // completed value, each channel's result is floored at 0.01 and stored under its name.
          for (int t = 0; lsed.Count > 0 && t < lsed[0].Length; t++)
          {
            for (int i = 0; i < lsed.Count; i++)
            {
              em[i] = lsed[i][t];
            }
            if (calc.Add(em))
            {
              var resimp = calc.GetResults();
              for (int i = 0; i < lsed.Count; i++)
              {
                resimp.Values[i] = Math.Max(0.01, resimp.Values[i]);
                impRes.AddorUpdate(lsedNames[i], resimp.Values[i]);
              }
            }
          }

          // The event is stamped one interval after the start of the data actually read.
          var eIm = new EventMarker(copyPacket.Timestamp.Add(TimeSpan.FromSeconds(repetitionInterval)), TimeSpan.Zero, EventTypes.Impedance, "");
          eIm.Impedance = impRes;

          impedanceEvents.Add(eIm);
        }
        catch (Exception x)
        {
          _logger.Error("Error reading data in Impedance test point:", x);

        }
        cnt++;
      }

      return impedanceEvents.ToArray();
    }


    /// <summary>
    /// The first event with a given id keeps it, and each later one gets a new Guid: three events
    /// sharing id A leave the first with A and two with new ids. The empty check guards Max, which
    /// throws on an empty sequence.
    /// </summary>
    protected void _ResolveDuplicateEventIds(List<EventMarker> events)
    {
      if (events.Count() != 0)
      {
        if (events.GroupBy(e => e.EventId).Max(g => g.Count()) > 1)
        {
          var msg = string.Format("duplicate event ids in edf file '{0}' - the duplicate events will receive new dynamically generated ids that will not be persisted!", FilePath);
          _logger.Debug(msg);

          var duppies = new List<Guid>(events.GroupBy(e => e.EventId)
                                             .Where(g => g.Count() > 1)
                                             .Select(g => g.Key));
          foreach (var dup in duppies)
          {
            foreach (var evt in events.Where(e => e.EventId == dup).Skip(1))
              evt.EventId = Guid.NewGuid();
          }
        }
      }
    }

    /// <summary>
    /// Collects video sync entries bounded by the exam start and end. With useVideos, they come
    /// from video files; otherwise, from .tvs files only, which is the form used to place Trackit
    /// event times.
    /// </summary>
    protected VideoSyncInfo _ReadVideoSyncInfo(bool useVideos = true)
    {
      VideoSyncInfo vsi = new VideoSyncInfo();
      IEnumerable<VideoFile> videoFiles;

      if (useVideos)
      {
        videoFiles = TvsFile.GetVideoFiles(_edfFile._GetVideoFiles(this.Segments?.ExamStartTime, this.Segments?.ExamEndTime), this.Segments.ExamStartTime, this.Segments.ExamEndTime);
      }
      else
      {
        videoFiles = TvsFile.GetVideoFilesFromTvsFiles(_edfFile._GetTvsFiles(this.Segments?.ExamStartTime, this.Segments?.ExamEndTime), this.Segments.ExamStartTime, this.Segments.ExamEndTime);
      }
      foreach (var videoFile in videoFiles)
      {
        vsi.Add(videoFile);
      }
      return vsi;
    }

    /// <summary>
    /// Built once and cached until Close. Each non-annotation trace combines its active label at +1
    /// with its reference at -1 when a reference name exists. Labels known to the default settings
    /// use their configured sensitivity, color and special flag; unknown labels get a sensitivity
    /// of 70.
    /// </summary>
    public override AsRecordedMontageCollection GetAsRecordedMontageCollection(Guid displayId)
    {
      if (_collection != null)
        return _collection;

      var allChannelControl = new AllChannelControl(70, 100, new Filter[] { });
      List<MontageTrace> traces = new List<MontageTrace>();

      var helper = new DefaultSettingsHelper(Config);
      List<TraceCombination> tracecombinations = new List<TraceCombination>();
      for (int channel = 0; channel < _edfFile.Header.TraceName.Length; channel++)
      {
        if (_edfFile.Header.TraceName[channel].Equals("Annotations", StringComparison.OrdinalIgnoreCase)) // skip annotations in montage collection
          continue;

        // The list is reused across channels; ToArray gives each trace its own copy.
        tracecombinations.Clear();
        tracecombinations.Add(new TraceCombination(_edfFile.Header.ActiveLabelNames[channel], 1.0d));
        if (!string.IsNullOrEmpty(_edfFile.Header.ReferenceLabelNames[channel]))
          tracecombinations.Add(new TraceCombination(_edfFile.Header.ReferenceLabelNames[channel], -1.0d));

        MontageTrace trace = null;
        Label label;
        if (helper.TryGetLabel(_edfFile.Header.ActiveLabelNames[channel], out label))
        {
          trace = new MontageTrace(System.Guid.NewGuid(), channel, _edfFile.Header.TraceName[channel],
            label.Description.DefaultSpecial, label.DefaultColor, true, true, label.SeriesDescriptionId == SeriesDescriptions.FENVEZA,
            new MontageDisplayParameter(label.Description.DefaultSensitivity, 100), new Filter[] { }, tracecombinations.ToArray());
        }
        else
        {
          trace = new MontageTrace(System.Guid.NewGuid(), channel, _edfFile.Header.TraceName[channel],
            false, 0U, true, true, true, null, new Filter[] { }, tracecombinations.ToArray());
          MontageDisplayParameter displayParameter = new MontageDisplayParameter(70, 100);

          trace.MontageDisplayParameter = displayParameter;

        }
        traces.Add(trace);
      }

      var montage = new Montage(Montage.AsRecordedMontageName, Montage.AsRecordedMontageId, 
        Data.ContextTypes.MontageTypeId.ReviewMontage, traces.ToArray(), -1, new Guid[] { });
      montage.AllChannelControl = allChannelControl;
      _collection = new AsRecordedMontageCollection();
      _collection.Add(montage);

      return _collection;
    }

    /// <summary>
    /// Reads whole data records covering the window and trims them afterwards. For example, 1 s
    /// records with dateTime 10:00:05.5 and duration 2 start at block 10:00:05, so the span to
    /// cover is 2.5 s and 3 blocks are read. A channel whose label is missing from the collection
    /// raises InvalidDataException.
    /// </summary>
    private void _Read(DateTime dateTime, double duration, out IPacket storagePacket)
    {
      try
      {
        var packet = new StoragePacket();
        storagePacket = packet;

        int block = _edfFile.TimeToBlock(dateTime);

        packet.Timestamp = (_edfFile.BlockToTime(block)).RoundToSecond();

        var skipEnd = (dateTime + TimeSpan.FromSeconds(duration)) - packet.Timestamp;

        int blocks = (int)Math.Ceiling(skipEnd.TotalSeconds / _edfFile.Header.DurationOfDataRecord);

        short[][] destinationBuffer = new short[_edfFile.Header.NumberOfSignalsInDataRecordExcludingAnnotations][];

        int annIndex = _edfFile.GetIndexOfAnnotations();
        for (int i = 0; i < _edfFile.Header.NumberOfSignalsInDataRecord; i++)
        {
          if (i != annIndex)
          {
            var label = Labels.GetLabel(_edfFile.Header.ActiveLabelNames[i]);
            if (label == null)
              throw new InvalidDataException("Label not found in collection: " + _edfFile.Header.ActiveLabelNames[i]);

            var newSerie = new StorageSerieShort();
            newSerie.SeriesDescriptionId = label.SeriesDescriptionId;

            _InitializeSerie(blocks, i, newSerie);
            // Indexed by packet.Count, not by signal index, so skipping the annotations signal
            // leaves no gap in the destination buffer.
            destinationBuffer[packet.Count] = newSerie.Samples;
            packet.Add(newSerie);
          }
        }

        int readBlocks = 0;
        readBlocks = _edfFile.Read(ref destinationBuffer, block, blocks);

        _TruncatePacket(dateTime, duration, packet, blocks, readBlocks);
      }
      catch (Exception x)
      {
        _logger.Error(x);
        throw;
      }
    }

    /// <summary>
    /// Allocates the per-record sample count times the number of blocks; for example, 256 samples
    /// over 3 blocks gives 768.
    /// </summary>
    protected void _InitializeSerie(int blocks, int channel, AStorageSerie serie)
    {
      serie.SamplingRate = new SamplingRate() { Numerator = (int)_edfFile.Header.GetSamplingRate(channel), Denominator = 1 };
      serie.Resolution = _edfFile.Header.Resolution[channel];
      serie.Offset = _edfFile.Header.Offset[channel];
      serie.Name = _edfFile.Header.ActiveLabelNames[channel];
      serie.Alloc(_edfFile.Header.SampleCount[channel] * blocks);
    }

    /// <summary>
    /// When the file ends early, each series is cut to the records actually read. Then the excess
    /// is trimmed at both ends. Continuing the example: start 10:00:05, request 10:00:05.5 for 2 s,
    /// packet 3 s long gives leftDiff 0.5 and rightDiff (3 - 2) - 0.5 = 0.5.
    /// </summary>
    protected void _TruncatePacket(DateTime dateTime, double duration, StoragePacket packet, int blocks, int readBlocks)
    {
      if (readBlocks < blocks)
      {
        for (int i = 0; i < _edfFile.Header.NumberOfSignalsInDataRecordExcludingAnnotations; i++)
        {
          packet[i].Trunc(readBlocks * _edfFile.Header.SampleCount[i]);
        }
      }

      double leftDiff = (dateTime - packet.Timestamp).TotalSeconds;
      double rightDiff = (packet.Duration.TotalSeconds - duration) - leftDiff;
      if (Math.Abs(leftDiff) >= double.Epsilon || Math.Abs(rightDiff) >= double.Epsilon)
        packet.Trim(leftDiff, rightDiff);
    }

    /// <summary>
    /// Builds the EDF+ patient field as code, sex, birthdate and name, separated by spaces, with X
    /// for each unknown item. An example is "1234 M 02-MAR-1980 Lastname_Firstname ", and a null
    /// patient gives four X fields.
    /// </summary>
    private string _GetPatientIdentification(Patient.Extensions.PatientInfo patient)
    {
      StringBuilder sb = new StringBuilder();

      if (patient == null)

      {
        sb.Append("X X X X ");
        return sb.ToString();
      }
      if (!string.IsNullOrEmpty(patient.Id))
      {
        sb.AppendFormat("{0} {1} ", patient.Id,
          patient.GenderMale.HasValue == true ?
            patient.GenderMale.Value == true ? "M" : "F" : "X");
      }
      else
      {

        sb.AppendFormat("{0} {1} ", "X", "X");
      }

      if (patient.DateOfBirth != DateTime.MinValue)
      {
        string dateOfBirth = patient.DateOfBirth.ToString("dd-MMM-yyyy", EdfHelper.FormatProvider).ToUpper();
        sb.AppendFormat("{0} ", dateOfBirth);
      }
      else
      {

        sb.Append("X ");
      }

      if (!string.IsNullOrWhiteSpace(patient.LastName))
      {
        sb.AppendFormat("{0}_{1} ", patient.LastName, patient.FirstName);
      }
      else
      {

        sb.Append("X ");
      }

      return sb.ToString();
    }

    /// <summary>
    /// Builds the EDF+ recording field: "Startdate", the recording date, the exam id, the physician
    /// and a final X. A missing date appends two X values, and a null exam gives four.
    /// </summary>
    private string _GetRecordingIdentification(Patient.Extensions.ExamInfo exam)
    {
      StringBuilder sb = new StringBuilder();

      sb.Append("Startdate ");

      if (exam == null)
      {
        sb.Append("X X X X ");
        return sb.ToString();
      }

      if (exam.RecordedDate != DateTime.MinValue)
      {
        string recordedDate = exam.RecordedDate.ToString("dd-MMM-yyyy", EdfHelper.FormatProvider).ToUpper();
        sb.AppendFormat("{0} ", recordedDate);
      }
      else
      {
        sb.Append("X X ");
      }

      if (!string.IsNullOrEmpty(exam.Id))
        sb.AppendFormat("{0} ", exam.Id);
      else
        sb.Append("X ");


      if (!string.IsNullOrWhiteSpace(exam.Physician))
        sb.AppendFormat("{0} ", exam.Physician);
      else
        sb.Append("X ");


      sb.Append("X ");

      return sb.ToString();
    }

    /// <summary>
    /// Attaches each event's type by id and queues all events for annotation encoding;
    /// SingleOrDefault throws if two types share an id. Nothing is queued when annotations are
    /// disabled.
    /// </summary>
    protected override void _PrepareEvents(EventCollection events, EventTypes eventTypes)
    {
      if (_disableAnnotations)
        return;

      if (eventTypes != null)
      {
        foreach (var eventMarker in events)
          eventMarker.EventType = eventTypes.SingleOrDefault(t => t.EventTypeId == eventMarker.EventTypeId);
      }

      _remainingEvents = new Queue<EventMarker>(events);
    }

    /// <summary>
    /// Zero-rate series are removed back to front so indices not yet visited stay valid.
    /// Annotations are built after that removal, so the channel index matches the written layout.
    /// </summary>
    protected override void _PostReadPreWrite(IDataAccess target, Label[] labels, DateTime currentTime, double secondsToRead, StoragePacket packet)
    {
      //Make sure not to write sample rate 0 in edf file - that's prohibited!
      for (int i = packet.Count - 1; i >= 0; i--)
      {
        if (packet[i].SamplingRate == 0)
          packet.RemoveAt(i);
      }

      _CreateAnnotations(currentTime, packet);

      base._PostReadPreWrite(target, labels, currentTime, secondsToRead, packet);
    }

    /// <summary>
    /// Encodes queued events into EDF+ annotation bytes, one data record at a time, sized to the
    /// packet's base rate. At 256 Hz, with 1 s records and 2-byte samples, each record holds 256
    /// samples or 512 bytes. Only whole records are produced.
    /// </summary>
    private void _CreateAnnotations(DateTime currentTime, StoragePacket packet)
    {
      if (_disableAnnotations)
        return;

      var duration = packet.Duration.TotalSeconds;
      var sr = new ralvaTra.Signum.Data.SamplingRate((double)packet.BaseSamplingRate);
      var maxSamplesPerDataRecord = (int)(sr * DataRecordDuration.TotalSeconds);
      var sampleSize = maxSamplesPerDataRecord * _edfFile.SampleSize;

      var numberOfRecords = (int)(duration / DataRecordDuration.TotalSeconds);
      byte[] data = new byte[numberOfRecords * sampleSize];

      var time = currentTime;
      var indexFromStart = 0;

      for (int dr = 0; dr < numberOfRecords; dr++)
      {
        // Serialize data record timestamp
        var tmpStamp = EdfAnnotation.GetSerializedDataRecordTimeStamp((time - _edfFile.Header.RecordingStart).TotalSeconds);

        Buffer.BlockCopy(tmpStamp, 0, data, indexFromStart, tmpStamp.Length);
        indexFromStart += tmpStamp.Length;

        // Serialize annotations for the next data record
        EventMarker currentEvent;
        while (_remainingEvents.Count > 0 && (currentEvent = _remainingEvents.Peek()) != null)
        {
          var ann = currentEvent.Annotation;
          if (string.IsNullOrEmpty(ann) && currentEvent.EventType != null)
            ann = currentEvent.EventType.Name;

          // Events with neither annotation text nor a type name are discarded rather than written.
          if (string.IsNullOrEmpty(ann))
          {
            _remainingEvents.Dequeue();
            continue;
          }

          var serializedAnnotation = new EdfAnnotation(
                                            ann,
                                            (currentEvent.StartTime - _edfFile.Header.RecordingStart).TotalSeconds,
                                            currentEvent.Duration.TotalSeconds
                                          ).Serialize();

          var indexFromStartOfDr = indexFromStart - (sampleSize * dr);

          // Exit the loop if there is no room for the next event
          if (sampleSize - indexFromStartOfDr < serializedAnnotation.Length)
            break;

          // Exit the loop if hitting buffer end
          if (indexFromStart + serializedAnnotation.Length >= data.Length)
            break;

          _remainingEvents.Dequeue();

          Buffer.BlockCopy(serializedAnnotation, 0, data, indexFromStart, serializedAnnotation.Length);
          indexFromStart += serializedAnnotation.Length;
        }

        time = time + DataRecordDuration;
        // Resets the write position to the next record boundary, so unused bytes in a record stay
        // zero.
        indexFromStart = (dr + 1) * sampleSize;
      }

      var shortBuffer = new short[maxSamplesPerDataRecord * numberOfRecords];
      // Reinterprets the annotation bytes as 16-bit samples, two bytes per sample.
      Buffer.BlockCopy(data, 0, shortBuffer, 0, data.Length);

      int annoIndex = packet.IndexOf("Annotations");
      // The Annotations series is appended when missing. If it is present at a different index
      // than the header declared, an exception is thrown, because its samples would otherwise land
      // in the wrong signal.
      if (_indexOfAnnotationsChannel > packet.Count - 1 || annoIndex < 0)
      {
        _AddAnnotationChannel(packet, sr);
      }
      else if (_indexOfAnnotationsChannel != annoIndex)
      {
        var message = "Index of annotations channel doesn't match with packet!";
        throw new InvalidOperationException(message);
      }
      packet[_indexOfAnnotationsChannel].Set(shortBuffer);
    }

    /// <summary>
    /// Appended after all existing series, with offset 0 and resolution 1/32767, so the stored
    /// shorts carry the raw annotation bytes.
    /// </summary>
    private void _AddAnnotationChannel(StoragePacket packet, SamplingRate sr)
    {
      // Add annotations channel
      packet.Add(new StorageSerieShort("Annotations", (short)packet.Count,
                                       sr, 0, 1 / (double)_DataTypeMaxValue, SeriesDescriptions.FENVEZA));
    }

    protected override string _GetFileExtension()
    {
      return ".edf";
    }

    /// <summary>
    /// When annotations are enabled and missing, the packet is replaced by a clone with zero-rate
    /// series removed and an Annotations series added at the base rate. The packet returned by the
    /// base is left unchanged. An existing Annotations series at the wrong index raises an
    /// exception.
    /// </summary>
    protected override StoragePacket _ReadInitPacket(IDataAccess target, LabelCollection labels)
    {
      var packet = base._ReadInitPacket(target, labels);

      int annoIndex = packet.IndexOf("Annotations");
      if (!_disableAnnotations && annoIndex < 0)
      {
        packet = packet.Clone() as StoragePacket;

        //Make sure not to send fake annotation sample rate, as edf writer cannot handle that.
        for (int i = packet.Count - 1; i >= 0; i--)
        {
          if (packet[i].SamplingRate == 0)
            packet.RemoveAt(i);
        }

        var sr = new ralvaTra.Signum.Data.SamplingRate((double)packet.BaseSamplingRate);
        _AddAnnotationChannel(packet, sr);
      }
      else if (_indexOfAnnotationsChannel != annoIndex)
      {
        var message = "Index of annotations channel doesn't match with packet!";
        throw new InvalidOperationException(message);
      }

      return packet;
    }

    protected override void _CreateHeader(IDataAccess target,
      Patient.Extensions.ExamInfo examInfo,
      Patient.Extensions.PatientInfo patientInfo,
      Patient.Extensions.VisitInfo visitInfo)
    {
      // Descriptions come from the target's first segment and are cloned, and only channels
      // switched on are written.
      var descriptions = target.ReadInfo(InfoTypes.ChannelsDescriptionsInfo, Guid.Empty) as ChannelsDescriptions;
      var channelDescriptions = Tools.Clone<ChannelDescriptions>(descriptions.First());
      channelDescriptions = new ChannelDescriptions(channelDescriptions.Where(x => x.On));

      // Use annotations channel only when parameter is set and it does not exist
      if (bool.TryParse(ConfigurationManager.AppSettings["EdfDisableAnnoations"], out _disableAnnotations))
        Trace.WriteLine("Disable annotations: " + _disableAnnotations.ToString());

      if (!_disableAnnotations)
      {
        // An added Annotations channel runs at the highest channel rate, so each of its records
        // has room for the most bytes.
        var maxsamplingrate = channelDescriptions.Max(x => x.SamplingRate);

        _indexOfAnnotationsChannel = channelDescriptions.IndexOf("Annotations");
        var sr = new ralvaTra.Signum.Data.SamplingRate((double)(maxsamplingrate));

        if (_indexOfAnnotationsChannel < 0)
        {
          var cD = new ChannelDescription()
          {
            ChannelIndex = (short)_indexOfAnnotationsChannel,
            DatasourceId = DatasourceTypes.RawData,
            Offset = 0,
            Resolution = 1 / (double)_DataTypeMaxValue,
            DataType = DataType.FullName,
            SamplingRate = sr,
            Name = "Annotations",
            LabelType = "EDF",
            TraceName = "Annotations",
            PhysicalDimension = "",
            PreFilter = "",
          };

          channelDescriptions.Add(cD);

        }
      }

      var channelCount = channelDescriptions.Count;
      // Recomputed after the optional add, so the index matches the final channel order, or stays
      // -1 when annotations are disabled.
      _indexOfAnnotationsChannel = channelDescriptions.IndexOf("Annotations");

      var reserved = new List<string>();
      for (int i = 0; i < channelCount; i++)
        reserved.Add(" ");

      // The header length is one fixed block plus one block per channel. The record count is the
      // exam length rounded to whole 1 s records. EDF+C is used when start plus duration reaches
      // the exam end or EDF+C is forced; otherwise EDF+D. Physical limits are resolution times the
      // digital limits: a resolution of 0.1 gives -3277 and 3277.
      var header = new EdfHeader(
        EdfVersionNumber,
        _GetPatientIdentification(patientInfo),
        _GetRecordingIdentification(examInfo),
        target.Segments.ExamStartTime,
        EdfHeader.EdfHeaderSize + (channelCount * EdfHeader.EdfHeaderSize),
        (long)Math.Round(target.Segments.ExamDuration.TotalSeconds / _defaultDataRecordLength),
        _defaultDataRecordLength,
        channelCount,

        _onlyEDFC || target.Segments.ExamStartTime + target.Segments.ExamDuration == target.Segments.ExamEndTime ? "EDF+C" : "EDF+D",
         new EdfHeaderRecord(
         channelCount,
         channelDescriptions.Select(d => string.Format("{0} {1}", d.LabelType ?? "FENVEZA", d.TraceName ?? string.Format("{0}-{1}", d.LabelName, "Ref"))).ToArray(),
         channelDescriptions.Select(d => d.TransducerType ?? "").ToArray(),
         channelDescriptions.Select(d => d.PhysicalDimension ?? "uV").ToArray(),
         channelDescriptions.Select(d => Math.Round(d.Resolution * _DataTypeMinValue)).ToArray(),
         channelDescriptions.Select(d => Math.Round(d.Resolution * _DataTypeMaxValue)).ToArray(),
         Enumerable.Repeat(_DataTypeMinValue, channelCount).ToArray(),
         Enumerable.Repeat(_DataTypeMaxValue, channelCount).ToArray(),
         channelDescriptions.Select(d => d.PreFilter ?? "HP:0Hz LP:0Hz N:0Hz").ToArray(),
         channelDescriptions.Select(d => (int)Math.Round((double)d.SamplingRate * _defaultDataRecordLength)).ToArray(),
         reserved.ToArray(),
         channelDescriptions.Select(d => d.Resolution).ToArray(),
         channelDescriptions.Select(d => d.Offset).ToArray(),
         Config)
        );

      _edfFile.WriteHeader(header);
    }

    public Type DataType
    {
      get { return typeof(short); }
    }

    protected int _DataTypeMaxValue
    {
      get
      {
        return short.MaxValue;
      }
    }

    protected int _DataTypeMinValue
    {
      // Evaluates to -32768, the lower bound of a 16-bit sample.
      get { return -1 * _DataTypeMaxValue - 1; }
    }

    public override bool SupportsPacket(Guid packetTypeId, out bool canAppend)
    {
      if (packetTypeId == PacketTypes.StoragePacket)
      {
        canAppend = true;
        return true;
      }
      else
      {
        canAppend = false;
        return false;
      }
    }

    /// <summary>
    /// Starts recording on the first packet. Each buffered packet is then cut into whole frames of
    /// one data record; for example, a 3.5 s packet with 1 s records gives 3 frames. Short samples
    /// pass through. The SampleCounter channel is wrapped to 16 bits, and other wider samples are
    /// high-pass filtered to shorts. A packet shorter than one frame is appended as is.
    /// </summary>
    protected override void _OnDequeueBuffer()
    {
      StoragePacket data;
      while (_buffer.Dequeue(out data))
      {
        if (!IsRecording)
          base.StartRecording2(_amplifierSetup, data);

        var dataFrameDuration = _GetDataFrameDuration();
        var frames = (int)(data.Duration.TotalSeconds / dataFrameDuration.TotalSeconds);

        if (frames > 0)
        {
          for (int f = 0; f < frames; f++)
          {
            var temp = new short[data.Count][];

            for (int c = 0; c < data.Count; c++)
            {
              var samples = ((ATimeSerie<StorageSerieHeader>)data[c]).GetSamples(TimeSpan.FromSeconds(f * dataFrameDuration.TotalSeconds), dataFrameDuration);

              if (samples.GetType() == typeof(short[]))
              {
                temp[c] = samples as short[];
              }
              else
              {
                if (!data[c].Name.Equals("SampleCounter", StringComparison.InvariantCultureIgnoreCase))
                  _HighPassFilter(c, samples as int[], temp);
                else
                {
                  temp[c] = _ResetSampleCounter(samples);
                }
              }
            }

            _edfFile.AppendFrame(temp);
          }
        }
        else
        {
          var temp = new short[data.Count][];
          for (int c = 0; c < data.Count; c++)
          {
            temp[c] = (short[])data[c].Samples;
          }
          _edfFile.AppendFrame(temp);
        }
      }
    }

    /// <summary>
    /// Reduces each value modulo 65536 before the cast to short; for example, 70000 becomes 4464.
    /// </summary>
    private short[] _ResetSampleCounter(Array samples)
    {
      short[] res = new short[samples.Length];

      int i = 0;
      foreach (int s in samples)
      {
        res[i] = (short)(s % (((long)ushort.MaxValue) + 1));
        i++;
      }
      return res;
    }

    /// <summary>
    /// One high-pass filter per channel index, kept across frames so the filter state carries over
    /// between appends; the filters are disposed in Close.
    /// </summary>
    Dictionary<int, Iir64f> _highpassFilter;

    /// <summary>
    /// Creates a channel's filter on first use, with its cutoff at 0.16 Hz normalized by the common
    /// sampling rate: 0.000625 at 256 Hz. Each filtered value is cast to short, which drops its
    /// fraction.
    /// </summary>
    private void _HighPassFilter(int channel, int[] samplesArray, short[][] data)
    {
      if (_highpassFilter == null)
        _highpassFilter = new Dictionary<int, Iir64f>();

      data[channel] = new short[samplesArray.Length];

      short[] nonDataArr = data[channel];

      if (!_highpassFilter.ContainsKey(channel))
      {
        Iir64f v = new Iir64f();
        v.GenHighPass(0.16 / (double)_amplifierSetup.CommonSamplingRate, 0, 1, IIRFilterType.Butterworth);
        _highpassFilter[channel] = v;
      }

      for (int i = 0; i < samplesArray.Length; i++)
      {
        var filtered = _highpassFilter[channel].Filter((double)samplesArray[i]);
        nonDataArr[i] = (short)filtered;
      }
    }

    public override string FilePath
    {
      get { return _edfFile.FilePath; }
    }

    protected override TimeSpan _GetDataFrameDuration()
    {
      return Tools.FromSeconds(_edfFile.Header.DurationOfDataRecord);
    }

    /// <summary>
    /// Reopens the EDF structure on the stream from _Open and reloads its info, so _stream must
    /// already be open.
    /// </summary>
    protected override Segments _ReadSegments()
    {
      if (_edfFile == null)
        _edfFile = new EdfFile();
      _edfFile.Open(_stream, Config);
      _edfFile.LoadInfo();
      return _edfFile.Segments;
    }

    public override bool IsReadOnly
    {
      get { return true; }
    }

    public override int ChannelCount
    {
      get
      {
        return _edfFile.ChannelCount;
      }
    }

    protected override Segments _GetSegments()
    {
      return _edfFile.Segments;
    }

    /// <summary>
    /// Requests to convert video files do nothing here; only plain copies reach the base.
    /// </summary>
    protected override void _CopyVideoFiles(VideoSyncInfo vsi, string targetDir, string videoSubfolder, bool convertFile = false)
    {
      if (!convertFile)
      {
        base._CopyVideoFiles(vsi, targetDir, videoSubfolder, convertFile);
      }
    }

    public override int SampleSize
    {
      get
      {
        if (_edfFile == null)
          return 0;
        return _edfFile.SampleSize;
      }
    }

    /// <summary>
    /// Files with 2-byte samples get no DC filter setting. Any other sample size gets a DC filter
    /// value of 0 and a fixed amplifier id.
    /// </summary>
    protected override AsRecordedAmplifierSetupCollection _ReadAmplifierSetups()
    {
      var setups = base._ReadAmplifierSetups();
      foreach (var asr in setups)
      {
        if (_edfFile.SampleSize == 2)
        {
          asr.SetDCFilter(null);
        }
        else
        {
          asr.SetDCFilter(0);
          asr.AmplifierId = AmplifierConstants.T4_68AmplifierId;
        }
      }

      return setups;
    }

    protected override void _OnWriteSynchronusly(IPacket packet)
    {
      throw new NotImplementedException();
    }
  }
}
