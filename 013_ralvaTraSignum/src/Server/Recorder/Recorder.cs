namespace ralvaTra.Signum.Server.Recorder
{
  using System;
  using System.Collections.Generic;
  using System.IO;
  using System.Linq;
  using System.ServiceModel;

  using log4net;

  using ralvaTra.Patient.Data;
  using ralvaTra.Patient.Extensions;
  using ralvaTra.Signum.Data;
  using ralvaTra.Signum.Data.Packets;

  using Toolbox.Utils;

  /// <summary>
  /// Online exam import: a recorder streams an exam into the exam work area of its access code
  /// (packets, infos) and uploads its files in chunks that FileAssembler puts back together.
  /// The session (exam, file assembler) outlives a broken connection in RecorderSessionState.
  /// </summary>
  [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, ConcurrencyMode = ConcurrencyMode.Multiple)]
  public class Recorder : SessionOwnerBase, IRecorder, IDisposable
  {
    internal static readonly ILog _logger = LogManager.GetLogger(typeof(Recorder));

    protected DateTime _lastActivity = DateTime.Now;
    protected Guid _instanceId = Guid.NewGuid();
    protected EventMarker _openDataCorruptionEvent;
    protected readonly List<DateTime> _pendingSegmentChangeTimes = new List<DateTime>();

    public Recorder()
        : this(_ParseAccessCode(), true) { }

    protected Recorder(Guid accessCode, bool init)
        : base(accessCode, init) { }

    protected override SessionStateBase _GetSessionState()
    {
      return RecorderSessionState.GetRecorderSessionState(_AccessCode, _GetPatientServiceInfo);
    }

    protected FileAssembler _FileAssembler
    {
      get
      {
        var state = (RecorderSessionState)_State;
        return state.FileAssembler ?? (state.FileAssembler = _CreateFileAssembler(_AccessInfo.ExamWorkareaPath));
      }
    }

    protected virtual FileAssembler _CreateFileAssembler(string path)
    {
      return new FileAssembler(path);
    }

    /// <summary>Runs the action; anything it throws reaches the client as a FaultException.</summary>
    protected T _ErrorHandler<T>(Func<T> action)
    {
      try
      {
        return action();
      }
      catch (FaultException)
      {
        throw;
      }
      catch (Exception ex)
      {
        _logger.Error(ex);
        throw new FaultException(ex.Message);
      }
    }

    protected void _ErrorHandler(Action action)
    {
      _ErrorHandler(() => { action(); return true; });
    }

    public virtual bool Open(Guid accessCode, byte compressionMode)
    {
      var info = Open2(new OnlineImportInfo { AccessCode = accessCode, CompressionMode = compressionMode });
      return info != null;
    }

    public virtual OnlineImportInfo Open2(OnlineImportInfo info)
    {
      throw new FaultException(new NotImplementedException().ToString());
    }

    public virtual void Create(Guid accessCode)
    {
      throw new FaultException(new NotImplementedException().ToString());
    }

    public void Start(byte[] amplifierSetup, byte[] storagePacket, byte compressionMode)
    {
      _ErrorHandler(() =>
      {
        _lastActivity = DateTime.Now;
        _Compression = (PacketCompression)compressionMode;
        // The first packet starts the recording with the setup (plain DataContract bytes, as the
        // home recorder sends it); any further packets are written after it.
        var packets = PacketSerializer.Deserialize(storagePacket, _Compression);
        var first = (StoragePacket)packets[0];
        _AddSegmentIfNecessary(first);
        _Exam.StartRecording2(Tools.DataContractDeserialize<AmplifierSetup>(amplifierSetup), first);
        _WritePackets(packets.Skip(1));
      });
    }

    public void StartAndVerifyPacket(byte[] amplifierSetup, byte[] storagePacket, byte compressionMode, uint crcForPacket)
    {
      _VerifyCrc(storagePacket, crcForPacket);
      Start(amplifierSetup, storagePacket, compressionMode);
    }

    public void Stop()
    {
      _ErrorHandler(() =>
      {
        if (_Exam != null && _Exam.IsRecording)
          _Exam.StopRecording();
        _Exam?.Refresh(RefreshTypes.All);
      });
    }

    public void WritePacket(Guid packetType, byte[] packet)
    {
      _ErrorHandler(() =>
      {
        _lastActivity = DateTime.Now;
        _WritePackets(PacketSerializer.Deserialize(packet, _Compression));
      });
    }

    public void WritePacketAndVerify(Guid packetType, byte[] packet, uint crcForPacket)
    {
      _VerifyCrc(packet, crcForPacket);
      WritePacket(packetType, packet);
    }

    public void WriteInfo(Guid infoType, DateTime timestamp, byte[] info)
    {
      _ErrorHandler(() =>
      {
        _lastActivity = DateTime.Now;
        // Infos come as plain DataContract bytes; the home recorder also sends infos it lacks (null).
        var settings = Tools.DataContractDeserialize(info,
            InfoTypes.GetCacheTypeFromInfoType(infoType), false) as IInfoBase;
        if (settings == null)
          return;
        _Exam.WriteInfo(timestamp, settings);
        _Exam.SaveInfoChanges();
      });
    }

    /// <summary>A file chunk of the exam's upload; chunk -1 with a checksum ends the file and verifies it.</summary>
    public void UploadFileChunk(Guid fileId, int chunkNo, byte[] chunk, string checksum, string fileName)
    {
      _ErrorHandler(() =>
      {
        _lastActivity = DateTime.Now;
        if (!string.IsNullOrEmpty(fileName) && Path.GetExtension(fileName) != string.Empty)
          ((RecorderSessionState)_State).HasVideo |= !FixedFileformats.FenmerioFENVEZAFormats.Contains(Path.GetExtension(fileName));
        _FileAssembler.AddChunkToFile(fileId, chunkNo, chunk, checksum, fileName);
      });
    }

    public int GetVerificationStatus(Guid fileId)
    {
      return _ErrorHandler(() => (int)_FileAssembler.GetVerifyStatus(fileId));
    }

    public void Close()
    {
      Close2(true);
    }

    public void Close2(bool completed)
    {
      _ErrorHandler(() =>
      {
        if (completed)
          CloseExam();
      });
    }

    protected virtual void _AddSegmentIfNecessary(StoragePacket packet)
    {
      if (packet.NewSegment)
        _pendingSegmentChangeTimes.Add(packet.Timestamp);
    }

    /// <summary>Writes ExamInfo.Path (and the named properties) back to the patient service.</summary>
    protected void _SaveInfo(Guid accessCode, string path, params string[] properties)
    {
      _AccessInfo.ExamInfo.Path = path;
      _AccessInfo.ExamInfo.RecordedDate = DateTime.Now;
      _PerformPatientServiceInfoAction(p => p.ServiceUpdateExamInfo2(accessCode, _AccessInfo.ExamInfo, false, properties));
    }

    private void _WritePackets(IEnumerable<IPacket> packets)
    {
      foreach (var packet in packets)
      {
        var storage = packet as StoragePacket;
        if (storage != null)
          _AddSegmentIfNecessary(storage);
        _Exam.Write(packet);
      }
    }

    /// <summary>CRC-32 (IEEE 802.3) of the packet bytes as sent.</summary>
    private static void _VerifyCrc(byte[] data, uint crc)
    {
      uint c = 0xFFFFFFFF;
      foreach (byte b in data)
      {
        c ^= b;
        for (int k = 0; k < 8; k++)
          c = (c & 1) != 0 ? (c >> 1) ^ 0xEDB88320 : c >> 1;
      }
      if (~c != crc)
        throw new FaultException("Packet failed CRC verification");
    }
  }
}
