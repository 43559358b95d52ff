/*
 * Serves signal packets for one display by building a chain of processors, chosen by the supplier
 * type id, behind a single PullProcessor and pulling data from it. Open must run first: it binds
 * the data access, loads the amplifier setup and montage into the InfoManager, hooks the info and
 * exam refresh events, and builds the chain. Segments that arrive through InfoChanged are kept in
 * _segments. Both Read and the continuous path use them to clip requests to recorded time; the
 * continuous path is StartContinuousRead, then GetNext until it returns false. Close disposes the
 * chain and drops the shared references.
 */
using System;
using System.Linq;
using log4net;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using ralvaTra.Signum.Server.Processors;

namespace ralvaTra.Signum.Server
{
  public class DataSupplier : IServerDataSupplier, IReviewDataSupplier
  {

    protected IInfoManager _infoManager;

    /// <summary>
    /// _pos is the start of the next continuous read and _lastEndPos the end of the previous
    /// packet, so their difference is the gap reported when a new data block begins.
    /// </summary>
    protected DateTime _pos;
    protected DateTime _lastEndPos;
    protected TimeSpan _packetDuration;
    protected TimeSpan _overlap;
    /// <summary>
    /// True when the next pulled packet opens a new block after a gap, which includes the first
    /// packet after StartContinuousRead.
    /// </summary>
    protected bool _isAtGap;
    /// <summary>
    /// Holds only segments with positive duration and is assigned only by _InfoManagerInfoChanged,
    /// so Read, Progress and the continuous path need a segments info to have arrived first.
    /// </summary>
    protected Segments _segments;
    protected double _totalSeconds;

    protected IDataAccess2 _DataAccess { get; set; }
    protected PullProcessor _TopPuller { get; set; }
    protected Guid _DataSupplierTypeId { get; set; }

    private static readonly ILog _logger = LogManager.GetLogger(typeof(DataSupplier));

#pragma warning disable 67
    /// <summary>
    /// Handlers added here are discarded and the supplier never raises this event; callers obtain
    /// data by calling Read or GetNext.
    /// </summary>
    public event Action DataReady
    {
      add { }
      remove { }
    }
#pragma warning restore 67

   /// <summary>
   /// displayId selects the InfoManager's display, which Open later uses to fetch the recorded
   /// montage for that display.
   /// </summary>
   public DataSupplier(Guid dataSupplierTypeId, Guid displayId)
    {
      _TopPuller = null;
      _DataSupplierTypeId = dataSupplierTypeId;
      _infoManager = new InfoManager(displayId);
    }

    /// <summary>
    /// A freshly generated type id does not match any known supplier type, so Open throws
    /// NotSupportedException unless a derived class overrides it.
    /// </summary>
    public DataSupplier()
    {
      _TopPuller = null;
      _DataSupplierTypeId = Guid.NewGuid();
      _infoManager = new InfoManager(Guid.Empty);
    }

    public virtual void Open(IDataAccess2 dataAccess)
    {
      _DataAccess = dataAccess;
      AsRecordedAmplifierSetupCollection _arAsList = _DataAccess.GetAsRecordedAmplifierSetupCollection();
      _infoManager.AmplifierSetupCollection = _arAsList;
      _infoManager.AsRecordedMontage = _DataAccess.GetAsRecordedMontageCollection(_infoManager.DisplayId);
      // Removing the handler before adding it keeps a single subscription when Open is called
      // again on the same instance.
      _infoManager.InfoChanged -= _InfoManagerInfoChanged;
      _infoManager.InfoChanged += _InfoManagerInfoChanged;

      // Only an FENVEZAExam exposes refresh notifications; other data access objects get no
      // refresh handling.
      FENVEZAExam fenvezaExam = _DataAccess as FENVEZAExam;
      if (fenvezaExam != null)
      {
        fenvezaExam.RefreshDataAccess += _DataAccessRefreshDataAccess;
      }

      // Each known type id maps to a fixed list of processor type names; any other id reaches the
      // NotSupportedException at the end.
      if (_DataSupplierTypeId == DataSupplierTypes.ReviewTracesSupplier)
      {
        _CreateProcessorChain("ralvaTra.Signum.Server.Processors.DisplayProcessor");
      }

      else if (_DataSupplierTypeId == DataSupplierTypes.PrintSupplier)
      {
        _CreateProcessorChain("ralvaTra.Signum.Server.Processors.DisplayProcessor");
      }

      else if (_DataSupplierTypeId == DataSupplierTypes.RawDataSupplier)
      {
        _CreateProcessorChain(new[] {
          "ralvaTra.Signum.Server.Processors.FilterProcessor",
          "ralvaTra.Signum.Server.Processors.DerivationProcessor",
          "ralvaTra.Signum.Server.Processors.CombinationProcessor",
          "ralvaTra.Signum.Server.Processors.ArtifactRemoverProcessor",
          "ralvaTra.Signum.Server.Processors.ReadProcessor"
        });
      }
      else if (_DataSupplierTypeId == DataSupplierTypes.RawDataSupplier2)
      {
        _CreateProcessorChain(new[] {
          "ralvaTra.Signum.Server.Processors.FilterProcessor",
          "ralvaTra.Signum.Server.Processors.DerivationProcessor",
          "ralvaTra.Signum.Server.Processors.CombinationProcessor",
          "ralvaTra.Signum.Server.Processors.ReadProcessor"
        });
      }
      else if (_DataSupplierTypeId == DataSupplierTypes.ContiniousFilteredDataSupplier)
      {
        _CreateProcessorChain(new[] {
          "ralvaTra.Signum.Server.Processors.TrendFilterProcessor",
          "ralvaTra.Signum.Server.Processors.DerivationProcessor",
          "ralvaTra.Signum.Server.Processors.CombinationProcessor",
          "ralvaTra.Signum.Server.Processors.ReadProcessor"
        });
      }
      else if (_DataSupplierTypeId == DataSupplierTypes.HalfwaveDecompositionDataSupplier)
      {
        _CreateProcessorChain("ralvaTra.Signum.Server.Processors.HalfwaveDecompositionProcessor");
      }
      else if (_DataSupplierTypeId == DataSupplierTypes.SleepStagingDataSupplier)
      {
        _CreateProcessorChain(new[] {
          "ralvaTra.Signum.Server.Processors.FilterProcessor",
          "ralvaTra.Signum.Server.Processors.DerivationProcessor",
          "ralvaTra.Signum.Server.Processors.CombinationProcessor",
          "ralvaTra.Signum.Server.Processors.ArtifactRemoverProcessor",
          "ralvaTra.Signum.Server.Processors.ReadProcessor"
        });
      }
      else if (_DataSupplierTypeId == DataSupplierTypes.ICARawDataSupplier)
      {
        _CreateProcessorChain(new[] {
          "ralvaTra.Signum.Server.Processors.DerivationProcessor",
          "ralvaTra.Signum.Server.Processors.CombinationProcessor",
          "ralvaTra.Signum.Server.Processors.SourceSeparateProcessor",
          "ralvaTra.Signum.Server.Processors.ReadProcessor"
        });
      }
      else if (_DataSupplierTypeId == DataSupplierTypes.SpectrumDataSupplier)
      {
        _CreateProcessorChain(new[] {
          "ralvaTra.Signum.Server.Processors.SpectrumProcessor",
          "ralvaTra.Signum.Server.Processors.FilterProcessor",
          "ralvaTra.Signum.Server.Processors.DerivationProcessor",
          "ralvaTra.Signum.Server.Processors.CombinationProcessor",
          "ralvaTra.Signum.Server.Processors.ArtifactRemoverProcessor",
          "ralvaTra.Signum.Server.Processors.ReadProcessor"
        });
      }

      else if (_DataSupplierTypeId == DataSupplierTypes.GenerateSourceMatricesDataSupplier)
      {
        _CreateProcessorChain("ralvaTra.Signum.Server.Processors.SourceMatrixWriteProcessor");
      }

      else if (_DataSupplierTypeId == DataSupplierTypes.OverviewSupplier)
      {
        _CreateProcessorChain(new[] { "ralvaTra.Signum.Server.Processors.ReadProcessor" });
        // The overview chain is told not to update its packet size.
        _TopPuller.Processor.UpdatePacketSize = false;
      }

      else if (_DataSupplierTypeId == DataSupplierTypes.StorageDataSupplier)
      {
        // With a one-entry chain the top processor is the ReadProcessor, which is what the cast
        // below relies on; storage packets are switched on here and off for RealRawDataSupplier.
        _CreateProcessorChain(new[] { "ralvaTra.Signum.Server.Processors.ReadProcessor" });
        ((ReadProcessor)_TopPuller.Processor).ProvideStoragePackets = true;
      }

      else if (_DataSupplierTypeId == DataSupplierTypes.RealRawDataSupplier)
      {
        _CreateProcessorChain(new[] { "ralvaTra.Signum.Server.Processors.ReadProcessor" });
        ((ReadProcessor)_TopPuller.Processor).ProvideStoragePackets = false;
      }
      else if (_DataSupplierTypeId == DataSupplierTypes.SpikeAndSeizureSupplier)
      {
        _CreateProcessorChain(new[] { "ralvaTra.Signum.Server.Processors.SpikeAndSeizureProcessor",
                                      "ralvaTra.Signum.Server.Processors.ReadProcessor",});
      }
      else
      {
        throw new NotSupportedException("Don't know how to handle this data supplier type id!");
      }
    }

    public double MilliSecondsPerRead { get { return 0; } }

    /// <summary>
    /// Keeps a filtered copy of each new segments info: segments with zero or negative duration are
    /// dropped, so a list of three segments with one empty leaves two. Other info types are
    /// ignored.
    /// </summary>
    protected virtual void _InfoManagerInfoChanged(object sender, InfoChangedEventArgs e)
    {
      {
        if (e.InfoType == InfoTypes.Segments)
        {
          var segments = e.Info as Segments;
          _segments = new Segments(segments.Where(x => x.Duration > TimeSpan.Zero),false);
        }
      }
    }

    /// <summary>
    /// Pushes refreshed exam data into the InfoManager; after Close both references are null, so a
    /// late refresh is only logged. Labels and Segments each refresh one item, while All also
    /// reloads the montage and the amplifier setup.
    /// </summary>
    void _DataAccessRefreshDataAccess(object sender, RefreshExamEventArgs e)
    {
      if (_infoManager == null || DataAccess == null)
      {
        _logger.Error("InfoManager or DataAccess is null while calling _DataAccessRefreshDataAccess");
        return;
      }
      if (e.RefreshType == RefreshTypes.Labels)
      {
        _infoManager.SetInfo(_DataAccess.Labels);
        return;
      }
      if (e.RefreshType == RefreshTypes.Segments)
      {
        _infoManager.SetInfo(_DataAccess.Segments);
        return;
      }
      if (e.RefreshType == RefreshTypes.All)
      {
        _infoManager.SetInfo(_DataAccess.Labels);
        _infoManager.SetInfo(_DataAccess.Segments);
        _infoManager.AsRecordedMontage = _DataAccess.GetAsRecordedMontageCollection(_infoManager.DisplayId);
        _infoManager.AmplifierSetupCollection = _DataAccess.GetAsRecordedAmplifierSetupCollection();
      }

    }

    /// <summary>
    /// The fields are cleared in finally, so the instance is emptied even when disposing the puller
    /// throws.
    /// </summary>
    public virtual void Close()
    {
      try
      {
        if (_TopPuller != null) _TopPuller.Dispose();
        var exam = _DataAccess as FENVEZAExam;
        if (exam != null)
        {
          exam.RefreshDataAccess -= _DataAccessRefreshDataAccess;
        }
      }
      finally
      {
        _DataAccess = null;
        _infoManager = null;
        _TopPuller = null;
      }
    }


    /// <summary>
    /// Factory hooks that derived classes can override to supply a different PullProcessor for the
    /// chain.
    /// </summary>
    protected virtual PullProcessor _CreateTopPuller(string processorType)
    {
      return new PullProcessor(processorType);
    }

    protected virtual PullProcessor _CreateTopPuller(string[] processorTypes)
    {
      return new PullProcessor(processorTypes);
    }


    /// <summary>
    /// Builds the chain, hands it the shared InfoManager and data access, then publishes the exam
    /// labels to the InfoManager; failures are logged and rethrown, so Open fails with them.
    /// </summary>
    protected void _CreateProcessorChain(string processorType)
    {
      try
      {
        _TopPuller = _CreateTopPuller(processorType);
        _TopPuller.Infomanager = _infoManager;
        _TopPuller.DataAccess = _DataAccess;
        _infoManager.SetInfo(_DataAccess.Labels);
      }
      catch (Exception ex)
      {
        _logger.Error(ex);
        throw;
      }
    }

    protected void _CreateProcessorChain(string[] processorTypes)
    {
      try
      {
        // An empty list is rejected with an exception before any puller is created, leaving
        // _TopPuller unchanged.
        if (processorTypes.Length == 0)
        {
          throw new NullReferenceException("No ProcessorType supplied!");
        }
        _TopPuller = _CreateTopPuller(processorTypes);
        _TopPuller.Infomanager = _infoManager;
        _TopPuller.DataAccess = DataAccess;
        _infoManager.SetInfo(DataAccess.Labels);
      }
      catch (Exception ex)
      {
        _logger.Error(ex);
        throw;
      }
    }

    /// <summary>
    /// With no segments an empty array is returned and the chain is not touched; otherwise RealStep
    /// first reduces the requested duration to the valid recorded span starting at start, and that
    /// span is pulled with both trailing time arguments zero.
    /// </summary>
    public virtual IPacket[] Read(DateTime start, TimeSpan duration)
    {
      try
      {
        IPacket[] result;
        if (_segments.Count == 0)
        {
          result = new IPacket[] { };
        }
        else
        {
          var validDuration = TimeSpan.Zero;
          validDuration = _segments.RealStep(start, duration);
          result = _TopPuller.Pull(start, validDuration, TimeSpan.Zero, TimeSpan.Zero);
        }
        return result;
      }
      catch (Exception ex)
      {
        _logger.Error(ex);
        throw;
      }
    }

    /// <summary>
    /// Passes through to the top processor, so GetData and GetTopProcessor need Open to have built
    /// the chain.
    /// </summary>
    public Byte[] GetData(int dataType, out int originalsize)
    {
      originalsize = 0;
      return _TopPuller.Processor.GetData(dataType, out originalsize);
    }

    public IProcessor GetTopProcessor()
    {
      return _TopPuller.Processor;
    }

    /// <summary>
    /// This and the following members throw NotSupportedException; the supplier serves only
    /// synchronous Read calls and the continuous GetNext loop.
    /// </summary>
    public void Clear()
    {
      throw new NotSupportedException();
    }

    public bool ASyncRead(DateTime start, TimeSpan duration)
    {
      throw new NotSupportedException();
    }

    public IPacket[] Current
    {
      get { throw new NotSupportedException(); }
    }

    public void AutoPage(DateTime start, TimeSpan duration, int direction)
    {
      throw new NotSupportedException();
    }

    public virtual void Stop()
    {
      throw new NotSupportedException();
    }

    public int MoveNext()
    {
      throw new NotSupportedException();
    }

    /// <summary>
    /// Null before Open and after Close.
    /// </summary>
    public IDataAccess DataAccess
    {
      get { return _DataAccess; }
    }

    public Guid DisplayId
    {
      get { return _infoManager.DisplayId; }
    }

    public IInfoManager InfoManager
    {
      get { return _infoManager; }
    }
    public void SetInfo(ISettingsInfo info)
    {
      _infoManager.SetInfo(info);
    }
    #region IServerDataSupply
    public double TotalSecondsRead
    {
      get { return _totalSeconds; }
    }

    /// <summary>
    /// Resets the continuous read state; without startTime reading begins at the start of the first
    /// segment. Because _isAtGap is set and _lastEndPos equals _pos, the first GetNext reports a
    /// new block with a zero gap. Any failure is wrapped in a new exception that keeps the original
    /// as its inner exception.
    /// </summary>
    public void StartContinuousRead(TimeSpan packetDuration, TimeSpan overlap, DateTime? startTime = null)
    {
      try
      {
        _pos = startTime ?? _segments.GetStartTime(0); // take into account break time ...
        _isAtGap = true;
        _lastEndPos = _pos;
        _packetDuration = packetDuration;
        _overlap = overlap;
        _totalSeconds = 0;
      }
      catch (Exception ex)
      {
        throw new Exception("Throwing Exception in DataSupplier.StartContinuousRead", ex);
      }
    }

    /// <summary>
    /// The fraction of the recording already passed: recorded seconds up to _pos divided by the
    /// exam duration, so 30 s into a 120 s exam gives 0.25.
    /// </summary>
    public double Progress
    {
      get
      {
        var result = 0.0;
        result = _segments.DateTime2RecordedSeconds(_pos).TotalSeconds/_segments.ExamDuration.TotalSeconds;
        return result;
      }
    }

#pragma warning disable 67
    public event Action<IPacket, TimeSpan> NewDataBlock;
#pragma warning restore 67

    /// <summary>
    /// Each call pulls one packet at _pos and then advances. ContinuousStep limits _packetDuration
    /// to valid recorded time, and a zero valid duration means the data is exhausted: the method
    /// returns false with an empty array.
    /// </summary>
    public virtual bool GetNext(out IPacket[] packets)
    {
      var step = _segments.ContinuousStep(_pos, _packetDuration, out var validDuration);
      if (validDuration.Ticks == 0)
      {
        packets = new IPacket[0];
        return false;
      }
      packets = _TopPuller.Pull(_pos, validDuration, TimeSpan.Zero, TimeSpan.Zero);

      // After a gap, the first non-info packet is announced through NewDataBlock together with the
      // gap length, which is _pos minus the end of the previous packet.
      if (_isAtGap)
      {
        var firstPacket = packets.FirstOrDefault(p => !(p is InfoPacket));
        if (NewDataBlock != null && firstPacket != null)
        {
          NewDataBlock(firstPacket, _pos - _lastEndPos);
        }
      }

      var end = _pos + validDuration;

      // Before a gap the position moves by the full valid duration, so the next block starts
      // fresh; otherwise it moves by the packet duration minus the overlap. With 10 s packets and
      // a 2 s overlap the position moves 8 s, so consecutive packets share 2 s.
      _isAtGap = _segments.IsGapAt(end);
      if (_isAtGap)
      {
        _pos = _segments.ContinuousStep(_pos, validDuration, out validDuration);
      }
      else
      {
        _pos = _segments.ContinuousStep(_pos, _packetDuration - _overlap, out validDuration);
      }
      // validDuration now holds the advance returned by the second ContinuousStep, so
      // TotalSecondsRead grows by 8 s per overlapping packet in the example above.
      _totalSeconds += validDuration.TotalSeconds;
      _lastEndPos = end;
      return true;
    }

    #endregion

    public Guid DataSupplierTypeId
    {
      get { return _DataSupplierTypeId; }
    }

    public void Refresh(RefreshTypes refreshType, Version serverVersion)
    {
      throw new NotSupportedException();
    }

    #region IReviewDataSupplier Members

    public Montage PrepareTransformation(Guid transformationId, MontageTrace[] traces)
    {
      throw new NotSupportedException();
    }

    #endregion
  }

}
