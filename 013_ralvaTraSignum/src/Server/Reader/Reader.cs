using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;

using log4net;

using ralvaTra.Patient.Extensions;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using ralvaTra.Signum.Server.Video;

using Toolbox.Utils;
using Toolbox.Utils.Compression;

namespace ralvaTra.Signum.Server.Reader
{
	/// <summary>
	/// The review service of one exam session (IReader): opens the exam of the access code, serves
	/// its data through data suppliers (one per display), its infos and the configuration, and takes
	/// the reviewer's changes when the access level allows them. Payloads are DataContract
	/// serialized; pages are packed with the packet compression the client's proxy took, and the
	/// payloads the client (034 ReadServiceProxy, the state managers) always decompresses, whatever
	/// that compression (config infos, GetExamData2 items, event chunks), are always compressed.
	/// The rest travels plain both ways.
	/// </summary>
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, ConcurrencyMode = ConcurrencyMode.Multiple)]
	public class Reader : SessionOwnerBase, IReader, IDisposable
	{
		/// <summary>Access level bit that allows changes to the exam.</summary>
		private const int ModifyAccessMask = 2;

		protected static readonly ILog _logger = LogManager.GetLogger(typeof(Reader));

		/// <summary>Video stream proxies of all readers of this server (set when the video host opened).</summary>
		public static VideoInstanceProviderLogics VideoProviderLogics { get; set; }

		protected DateTime _lastActivity = DateTime.Now;
		protected bool _useAbsoluteVideoPath;
		protected string _videoPath;
		protected readonly CompressionLogics _compressionLogics = new CompressionLogics(10);
		/// <summary>
		/// The packet mode set, and the mode pages are packed with: the one the client's proxy took
		/// (GetPacketCompression), before Open and before a mode was set (007) or after (034).
		/// </summary>
		private PacketCompression _compression, _takenCompression;
		private readonly ConcurrentDictionary<Guid, DataSupplier> _suppliers = new ConcurrentDictionary<Guid, DataSupplier>();
		private readonly List<VideoStreamProxy> _videoStreams = new List<VideoStreamProxy>();

		public Reader()
			: this(_ParseAccessCode())
		{
		}

		public Reader(Guid accessCode)
			: base(accessCode)
		{
		}

		#region Helpers for the derived readers

		/// <summary>The server licence is checked right after connecting to the patient service.</summary>
		protected override void _Connect()
		{
			base._Connect();
			_PerformPatientServiceInfoAction(p => p.CheckLicenseStatus());
		}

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

		protected byte[] _Compress(byte[] data)
		{
			return _compressionLogics.Compress(data);
		}

		protected byte[] _Decompress(byte[] data)
		{
			return _compressionLogics.Decompress(data, 0);
		}

		protected void _CheckExam()
		{
			if (_State == null || _Exam == null)
				throw new FaultException("No exam open");
		}

		protected virtual IConfigCache _GetConfigCache()
		{
			return ConfigCache.GetInstance(_AccessCode);
		}

		protected virtual void _SetConfigData()
		{
			if (_ConfigData == null)
				_ConfigData = _GetConfigCache();
		}

		/// <summary>Video files are looked up where the exam says, unless the client asked for absolute paths.</summary>
		protected virtual void _SetVideoSource(VideoSyncInfo videoSyncInfo)
		{
			if (!_useAbsoluteVideoPath && string.IsNullOrEmpty(videoSyncInfo.VideoPath))
				_SetDefaultVideoHostAndPath(videoSyncInfo);
		}

		protected virtual void _SetDefaultVideoHostAndPath(VideoSyncInfo videoSyncInfo)
		{
			videoSyncInfo.VideoPath = _videoPath ?? System.IO.Path.GetDirectoryName(_Exam.FilePath);
		}

		/// <summary>Hook for a derived reader to change or drop (null) an info before it is sent.</summary>
		protected virtual void _PreProcessExamData(ref IInfoBase info)
		{
			var videoSyncInfo = info as VideoSyncInfo;
			if (videoSyncInfo != null)
				_SetVideoSource(videoSyncInfo);
		}

		protected virtual void _OnConfigApplying(ISettingsInfo infoBase)
		{
		}

		protected virtual void _OnConfigSaving()
		{
		}

		protected IPacket[] _ReadPackets(DateTime start, TimeSpan duration, Guid dataSupplierInstanceId)
		{
			_lastActivity = DateTime.Now;
			return _GetSupplier(dataSupplierInstanceId).Read(start, duration);
		}

		private DataSupplier _GetSupplier(Guid dataSupplierInstanceId)
		{
			DataSupplier supplier;
			if (!_suppliers.TryGetValue(dataSupplierInstanceId, out supplier))
				throw new FaultException("Unknown data supplier " + dataSupplierInstanceId);
			return supplier;
		}

		/// <summary>In Gzip mode the client decompresses a page before deserializing it.</summary>
		private byte[] _SerializePackets(IPacket[] packets)
		{
			var data = PacketSerializer.Serialize(packets, _takenCompression);
			return _takenCompression == PacketCompression.Gzip ? _Compress(data) : data;
		}

		private ConfigInfo _ToConfigInfo(Guid infoType, ISettingsInfo[] infos)
		{
			var type = InfoTypes.GetCacheTypeFromInfoType(infoType).MakeArrayType();
			var array = Array.CreateInstance(type.GetElementType(), infos.Length);
			Array.Copy(infos, array, infos.Length);
			return new ConfigInfo { InfoType = infoType, Info = _Compress(Tools.DataContractSerialize(array, type, false)) };
		}

		#endregion

		#region IReader: session

		public virtual bool Open(Guid accessCode)
		{
			return _ErrorHandler(() =>
			{
				if (accessCode != _AccessCode)
					throw new FaultException(new AccessViolationException("Invalid access code").ToString());
				_lastActivity = DateTime.Now;
				_Connect();
				if (_Exam == null)
				{
					_SetConfigData();
					_Exam = new FENVEZAExam(_AccessCode, _AccessInfo.IDataAccessAssemblyName, _AccessInfo.IDataAccessClassName, _ConfigData);
					_Exam.Open(_AccessInfo.ExamInfo.ExamId, _AccessInfo.Path, !CanModify());
				}
				return true;
			});
		}

		public virtual bool Open2(Guid accessCode)
		{
			return Open(accessCode);
		}

		public virtual void Close(Guid dataSupplierInstanceId)
		{
			_ErrorHandler(() =>
			{
				DataSupplier supplier;
				if (_suppliers.TryRemove(dataSupplierInstanceId, out supplier))
					supplier.Close();
			});
		}

		public void EmailPasswordForSingleAccess(Guid accessCode)
		{
			_ErrorHandler(() => _PerformPatientServiceInfoAction(p => p.EmailPasswordForSingleReader(accessCode)));
		}

		public bool VerifyPassword(Guid accessCode, string password)
		{
			bool verified = false;
			_ErrorHandler(() => _PerformPatientServiceInfoAction(p => verified = p.VerifyPasswordForSingleReader(accessCode, password)));
			return verified;
		}

		public void ResetPasswordVerification(Guid accessCode)
		{
			_ErrorHandler(() => _PerformPatientServiceInfoAction(p => p.ResetPasswordVerification(accessCode)));
		}

		public void Ping()
		{
			_lastActivity = DateTime.Now;
		}

		void IReader.CloseExam()
		{
			_ErrorHandler(() =>
			{
				foreach (var id in _suppliers.Keys.ToArray())
					Close(id);
				CloseAndCleanupVideo();
				CloseExam();
			});
		}

		#endregion

		#region IReader: data

		public Guid NewDataSupplier(Guid dataSupplierTypeId, Guid displayId)
		{
			return _ErrorHandler(() =>
			{
				_CheckExam();
				var supplier = new DataSupplier(dataSupplierTypeId, displayId);
				supplier.Open(_Exam);
				var id = Guid.NewGuid();
				_suppliers[id] = supplier;
				return id;
			});
		}

		public void Refresh(RefreshTypes refreshType)
		{
			_ErrorHandler(() =>
			{
				_CheckExam();
				_Exam.Refresh(refreshType);
				foreach (var supplier in _suppliers.Values)
					supplier.Refresh(refreshType, null);
			});
		}

		public void RefreshAll()
		{
			Refresh(RefreshTypes.All);
		}

		public void SetPacketCompression(byte compression)
		{
			_compression = (PacketCompression)compression;
		}

		public byte GetPacketCompression()
		{
			return (byte)(_takenCompression = _compression);
		}

		public byte[] Read(DateTime start, TimeSpan duration, Guid dataSupplierInstanceId)
		{
			return _ErrorHandler(() => _SerializePackets(_ReadPackets(start, duration, dataSupplierInstanceId)));
		}

		public byte[][] ReadPages(DateTime[] start, TimeSpan[] duration, Guid dataSupplierInstanceId)
		{
			return _ErrorHandler(() => start.Select((s, i) => _SerializePackets(_ReadPackets(s, duration[i], dataSupplierInstanceId))).ToArray());
		}

		public byte[][] ReadPages2(DateTime[] start, TimeSpan[] duration, Guid dataSupplierInstanceId, out int originalsize)
		{
			var pages = ReadPages(start, duration, dataSupplierInstanceId);
			originalsize = pages.Sum(p => p.Length);
			return pages;
		}

		public byte[] GetAdditionalData(int type, Guid dataSupplierInstanceId, out int originalsize)
		{
			int size = 0;
			var data = _ErrorHandler(() => _GetSupplier(dataSupplierInstanceId).GetData(type, out size));
			originalsize = size;
			return data;
		}

		public virtual void SetInfo(byte[] info, Guid infoType, Guid dataSupplierInstanceId)
		{
			_ErrorHandler(() =>
			{
				if (infoType == InfoTypes.UseAbsoluteVideoPath)
				{
					_useAbsoluteVideoPath = true;
					return;
				}
				var settings = Tools.DataContractDeserialize(info, InfoTypes.GetCacheTypeFromInfoType(infoType), false) as ISettingsInfo;
				if (dataSupplierInstanceId == Guid.Empty)
					_CheckExam();
				else
					_GetSupplier(dataSupplierInstanceId).SetInfo(settings);
			});
		}

		public byte[] PrepareTransformation(Guid transformationId, byte[] traces, Guid dataSupplierInstanceId)
		{
			return _ErrorHandler(() =>
			{
				var montageTraces = Tools.DataContractDeserialize<MontageTrace[]>(traces);
				var montage = _GetSupplier(dataSupplierInstanceId).PrepareTransformation(transformationId, montageTraces);
				return Tools.DataContractSerialize(montage);
			});
		}

		public byte[] GetAsRecordedMontageInfo(Guid dataSupplierInstanceId)
		{
			return GetInfo(InfoTypes.AsRecordedMontageCollection, dataSupplierInstanceId, DateTime.MinValue);
		}

		/// <summary>
		/// The as-recorded montages are the supplier's: those changed after date (the last one
		/// DataSupplierProxy holds, which it appends them to; all when it holds none).
		/// </summary>
		public byte[] GetInfo(Guid infoType, Guid dataSupplierInstanceId, DateTime date)
		{
			return _ErrorHandler(() =>
			{
				_CheckExam();
				if (infoType == InfoTypes.AsRecordedMontageCollection)
					return Tools.DataContractSerialize(new AsRecordedMontageCollection(_GetSupplier(dataSupplierInstanceId).InfoManager.AsRecordedMontage.Where(m => date == DateTime.MinValue || m.ChangeTime > date)));
				var info = _Exam.ReadInfo(infoType, Guid.Empty);
				return info == null ? null : Tools.DataContractSerialize(info, info.GetType(), false);
			});
		}

		#endregion

		#region IReader: exam data

		/// <summary>An exam info, serialized unless asked otherwise; null when a derived reader drops it.</summary>
		public virtual object _GetExamData(Guid examDataType, bool serialize = true)
		{
			_CheckExam();
			var info = _Exam.ReadInfo(examDataType, Guid.Empty);
			_PreProcessExamData(ref info);
			if (info == null || !serialize)
				return info;
			return Tools.DataContractSerialize(info, info.GetType(), false);
		}

		public byte[] GetExamData(Guid examDataType)
		{
			return _ErrorHandler(() => _GetExamData(examDataType) as byte[]);
		}

		public ExamData[] GetExamData2(Guid[] examDataTypes)
		{
			return examDataTypes.Select(t => new ExamData { Type = t, Data = _Compress(GetExamData(t)) }).ToArray();
		}

		/// <summary>
		/// The as-recorded amplifier setups are no exam info (the exam holds them): those changed
		/// after fromDate, uncompressed, as DataSupplierProxy reads and appends them. Impedances
		/// are those taken after fromDate, video files those reaching past it, as the state
		/// managers append them.
		/// </summary>
		public byte[] GetExamData3(Guid examDataType, DateTime fromDate)
		{
			if (examDataType == InfoTypes.AmplifierSetupColection)
				return _ErrorHandler(() => { _CheckExam(); return Tools.DataContractSerialize(new AsRecordedAmplifierSetupCollection(_Exam.GetAsRecordedAmplifierSetupCollection().Where(s => s.ChangeTime > fromDate))); });
			if (examDataType == InfoTypes.ContinuousImpedanceInfo)
				return _ErrorHandler(() => { var all = _GetExamData(examDataType, false) as ContinuousImpedanceCollection; return all == null ? null : Tools.DataContractSerialize(new ContinuousImpedanceCollection(all.Where(r => r.GetTime() > fromDate))); });
			if (examDataType == InfoTypes.VideoSyncInfo)
				return _ErrorHandler(() =>
				{
					var sync = (_GetExamData(examDataType, false) as VideoSyncInfo)?.Copy();
					if (sync == null)
						return null;
					foreach (var file in sync.VideoFiles.Where(f => f.FENVEZAEnd <= fromDate))
						sync.Remove(file);
					return Tools.DataContractSerialize(sync);
				});
			return GetExamData(examDataType);
		}

		private bool _eventsChunkSent;

		/// <summary>
		/// All events in one chunk, then null: the client reads chunks until null; the next read
		/// starts again with all events.
		/// </summary>
		public byte[] GetEventsChunk()
		{
			var chunk = _eventsChunkSent ? null : GetExamData2(new[] { InfoTypes.EventCollectionInfo })[0].Data;
			_eventsChunkSent = !_eventsChunkSent && chunk != null;
			return chunk;
		}

		public virtual bool CanModify()
		{
			return _State != null && (_AccessInfo.AccessLevelGranted & ModifyAccessMask) == ModifyAccessMask;
		}

		public virtual void SetExamData(byte[] examData, Guid examDataType)
		{
			_ErrorHandler(() =>
			{
				if (!CanModify())
					return;
				var info = Tools.DataContractDeserialize(examData, InfoTypes.GetCacheTypeFromInfoType(examDataType), false) as IInfoBase;
				// several events come as one EventCollection
				var markers = info as IEnumerable<EventMarker> ?? (info is EventMarker ? new[] { (EventMarker)info } : null);
				if (markers != null)
					foreach (var marker in markers)
						_WriteEvent(marker);
				else
					_Exam.WriteInfo(DateTime.Now, info);
			});
		}

		/// <summary>
		/// Writes an event set by the client; a recording reader routes it into the recording instead.
		/// </summary>
		protected virtual void _WriteEvent(EventMarker marker)
		{
			_Exam.WriteInfo(DateTime.Now, marker);
		}

		public virtual void DeleteExamData(byte[] examData, Guid examDataType)
		{
			_ErrorHandler(() =>
			{
				if (!CanModify())
					return;
				// deleted events come as their ids, compressed: the exam deletes them when written
				if (examDataType == InfoTypes.CompressedEventIds)
					_Exam.WriteInfo(DateTime.Now, new CompressedDeleteEventGuids(examData));
				else
					_Exam.DeleteInfo(Tools.DataContractDeserialize(examData, InfoTypes.GetCacheTypeFromInfoType(examDataType), false) as IInfoBase);
			});
		}

		public bool PendingChanges()
		{
			return _Exam != null && _Exam.PendingChanges;
		}

		public void SaveInfoChanges()
		{
			_ErrorHandler(() =>
			{
				if (CanModify())
					_Exam.SaveInfoChanges();
			});
		}

		public void GenerateSources()
		{
			throw new FaultException(new NotSupportedException().ToString());
		}

		public virtual void Classify(Guid modelId, DateTime start, TimeSpan duration)
		{
			throw new FaultException(new NotSupportedException().ToString());
		}

		public Guid AutomaticSleepStaging()
		{
			Guid taskId = Guid.Empty;
			_ErrorHandler(() => _PerformPatientServiceInfoAction(p => taskId = p.RunAutomaticSleepStagingTask(_AccessInfo.ExamInfo.ExamId, _AccessCode)));
			return taskId;
		}

		#endregion

		#region IReader: configuration

		public byte[] GetConfigInfo(Guid infoType)
		{
			return _ErrorHandler(() =>
			{
				_SetConfigData();
				return _ToConfigInfo(infoType, _ConfigData.GetConfigInfo(infoType)).Info;
			});
		}

		public virtual ConfigInfo[] GetConfigInfos(Guid[] infoTypes)
		{
			return _ErrorHandler(() =>
			{
				_SetConfigData();
				return _ConfigData.GetConfigInfos(infoTypes).Select(t => _ToConfigInfo(t.Item1, t.Item2)).ToArray();
			});
		}

		public ConfigInfo GetCachedConfigInfo(Guid infoType, string cachedHash)
		{
			return GetCachedConfigInfoMD5(infoType, cachedHash);
		}

		/// <summary>The client's copy is up to date when its MD5 matches; the info then is not sent again.</summary>
		public ConfigInfo GetCachedConfigInfoMD5(Guid infoType, string cachedHash)
		{
			var info = GetConfigInfos(new[] { infoType }).Single();
			string hash;
			using (var md5 = System.Security.Cryptography.MD5.Create())
				hash = Convert.ToBase64String(md5.ComputeHash(info.Info));
			if (hash == cachedHash)
			{
				info.Info = null;
				info.IsUpToDate = true;
			}
			return info;
		}

		public List<ConfigInfo> GetCachedConfigInfoMD5_2(Dictionary<Guid, string> infoTypeHash)
		{
			return infoTypeHash.Select(kv => GetCachedConfigInfoMD5(kv.Key, kv.Value)).ToList();
		}

		public void Apply(byte[] info, Guid infoType)
		{
			_ErrorHandler(() =>
			{
				_SetConfigData();
				var settings = Tools.DataContractDeserialize(info, InfoTypes.GetCacheTypeFromInfoType(infoType), false) as ISettingsInfo;
				_OnConfigApplying(settings);
				_ConfigData.Apply(settings);
			});
		}

		public void ApplyConfigInfoBytes(ConfigBytes[] infos)
		{
			foreach (var info in infos)
				Apply(info.InfoData, info.InfoType);
		}

		public void Save(bool doNotSetLastUpdated = false)
		{
			_ErrorHandler(() =>
			{
				_OnConfigSaving();
				_ConfigData.Save(doNotSetLastUpdated);
			});
		}

		public void SaveConfigInfoes(List<Guid> infoTypes)
		{
			_ErrorHandler(() =>
			{
				_OnConfigSaving();
				_ConfigData.SaveConfigInfoes(infoTypes);
			});
		}

		public void Delete(byte[] info, Guid infoType)
		{
			_ErrorHandler(() =>
			{
				_SetConfigData();
				_ConfigData.Delete(Tools.DataContractDeserialize(info, InfoTypes.GetCacheTypeFromInfoType(infoType), false) as ISettingsInfo);
			});
		}

		#endregion

		#region IReader: video

		public bool SetVideoEndpointCount(int streamCount, int endpointCount)
		{
			lock (_videoStreams)
			{
				while (_videoStreams.Count < streamCount * endpointCount)
				{
					var proxy = new VideoStreamProxy();
					VideoProviderLogics?.AddInstance(proxy);
					_videoStreams.Add(proxy);
				}
				return VideoProviderLogics != null;
			}
		}

		/// <summary>The endpoints of a video source carry the ids of this reader's stream proxies.</summary>
		public ExtendedUri[] GetVideoStreamEndpoints(int sourceIndex)
		{
			lock (_videoStreams)
				return _videoStreams.Select(p => new ExtendedUri(p.SourceAddress?.Uri) { UniqueId = p.UniqueStreamId }).ToArray();
		}

		public void OpenVideoEndpoints()
		{
			lock (_videoStreams)
				foreach (var proxy in _videoStreams)
					proxy.OpenVideoEndpoint();
		}

		public void CloseAndCleanupVideo()
		{
			lock (_videoStreams)
			{
				foreach (var proxy in _videoStreams)
				{
					if (VideoProviderLogics != null)
						VideoProviderLogics.ReleaseInstance(proxy);
					else
						proxy.CloseAndCleanupVideo();
				}
				_videoStreams.Clear();
			}
		}

		#endregion

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				foreach (var supplier in _suppliers.Values)
					supplier.Close();
				_suppliers.Clear();
			}
			base.Dispose(disposing);
		}
	}
}
