/*
 * Puts a local (desktop) patient-data store and an optional remote server store behind one
 * patient-data interface and sends each call to one of them, or to both. Records carry a ServerId,
 * and _IsLocal compares it with _desktopServerId. Calls for records owned by this machine go to
 * the local store, while other calls go to the server when one is connected and are then followed
 * by _SendTriggerSync, which raises TriggerSync. Setting RemotePatientData starts a background
 * thread that drains _triggerSyncQueue about once a second and raises the same trigger.
 * Synchronize exchanges change sets in both directions while holding a machine-wide named mutex
 * and the write side of _synchronizationLock. Local inserts, visit reads and Logout take the read
 * side of that lock, so they cannot overlap a running exchange.
 */
using ralvaTra.Acquire.ViewModels.PatientClientLogics;
using System;
using System.Collections.Generic;
using System.Threading;
using IT = ralvaTra.Patient.Data;
using Parameters = ralvaTra.Patient.Data.Parameters;

using System.Linq;
using System.ServiceModel;

using log4net;

using Toolbox.Utils;
using Toolbox.Utils.Compression;
using ralvaTra.Patient.Extensions;
using System.Data.EntityClient;
using ralvaTra.Patient.Server.Data;
using ralvaTra.Patient.Desktop.Logics;
using ralvaTra.Patient.Client.Logics;
using ralvaTra.Patient.Data;
using System.Diagnostics;
using System.Collections.Concurrent;
using ralvaTra.Patient.Data.Exceptions;
using ralvaTra.Signum.MachineLearning.Data;
using System.Data;
using System.Data.SqlClient;

namespace ralvaTra.Acquire.ViewModels.PatientClientLogics
{
	/// <summary>
	/// Implements both IPatientData and IDualPatientData, so an instance can stand wherever a
	/// single store is expected. Its server ids are filled only when the two store properties are
	/// assigned, so those setters must run before any ownership-based routing.
	/// </summary>
	public class DualPatientData : IT.IPatientData, IT.IDualPatientData
	{
		#region (static) Support Stuff - Private Members
		/// <summary>
		/// Static, so it is shared by every instance in the process; it serializes the lazy
		/// server-id lookup in DesktopServerId.
		/// </summary>
		private static readonly object _instantiateLocker = new object();

		// Mutex that is used to synchronize database syncing in instances of DualPatientData
		private const string SYNC_MUTEX_NAME = @"Global\ralvaTra_DatabaseSync_ExamVerification_Mutex";
		/// <summary>
		/// Static and created lazily by Synchronize under SYNC_MUTEX_NAME. The Global\ prefix
		/// places a named mutex in the machine-wide namespace, so Synchronize calls from different
		/// instances and processes on one machine run one at a time.
		/// </summary>
		private static Mutex _globalSyncMutex;
		#endregion (static) Support Stuff - Private Members

		#region Private Variables
		private static readonly ILog _logger = LogManager.GetLogger(typeof(DualPatientData));

		/// <summary>
		/// Backing field of DesktopPatientData. A few methods read it directly rather than through
		/// the property; both give the same reference.
		/// </summary>
		private IT.IPatientData _desktopPatientData;
		private Thread _remoteSyncThread;
		private IT.IPatientData _remotePatientData;
		/// <summary>
		/// Loop flag of the background sync thread. It is written from other threads by
		/// _StopRemoteSyncThread, and volatile makes the thread see the change on its next loop
		/// test instead of a cached value.
		/// </summary>
		private volatile bool _remoteasyncrun = true;

		private readonly CompressionLogics _compression;
		private readonly IClientLogics _clientLogics;



		/// <summary>
		/// Version strings cached by GetServerVersion and parsed by _GetServerVersion; Logout
		/// resets both to null.
		/// </summary>
		private string _desktopServerVersion;
		private string _remoteServerVersion;
		#endregion Private Variables

		#region Protected Variables
		/// <summary>
		/// Id that marks a record as owned by this machine; _IsLocal, GetPatients2, DeletePatient
		/// and the report and exam filters compare against it. The DesktopPatientData setter and
		/// the lazy DesktopServerId getter fill it, and Logout clears it.
		/// </summary>
		protected Guid _desktopServerId;
		/// <summary>
		/// Any number of entries produce a single trigger on the next pass of _RemoteSyncThread;
		/// the strings are only written to the debug log.
		/// </summary>
		protected ConcurrentQueue<string> _triggerSyncQueue = new ConcurrentQueue<string>();
		/// <summary>
		/// NoRecursion makes a thread that already holds the lock throw LockRecursionException if
		/// it tries to enter again. A method that holds the read lock must therefore not call
		/// another method of this class that takes it. Synchronize takes the write side.
		/// </summary>
		protected ReaderWriterLockSlim _synchronizationLock = new ReaderWriterLockSlim(LockRecursionPolicy.NoRecursion);
		#endregion Protected Variables

		#region Public Members
		/// <summary>
		/// Assigning this property also reads the store's server id, so the store must be reachable
		/// at the moment it is assigned.
		/// </summary>
		public IT.IPatientData DesktopPatientData
		{
			get { return _desktopPatientData; }
			// A null value leaves _desktopServerId untouched, which is why Logout clears that
			// field itself.
			set
			{
				_desktopPatientData = value;
				if (_desktopPatientData != null)
				{
					// GetServerInfo is called on the store that was just assigned; any exception
					// it throws propagates out of the setter after the field has already been set.
					Guid serverid = DesktopPatientData.GetServerInfo().ServerId;
					_desktopServerId = serverid;

				}
			}
		}
		/// <summary>
		/// Loads the id on first use when the setter has not filled it. A repository is created
		/// from PatientManagmentRepositoryFactory, read and disposed. As long as the stored value
		/// remains Guid.Empty, every call repeats the lookup.
		/// </summary>
		public Guid DesktopServerId
		{
			get
			{
				// The lock is static, so concurrent getters on any instance wait for a lookup that
				// is in progress and then reuse the id it stored.
				lock (_instantiateLocker)
				{
					if (_desktopServerId == Guid.Empty)
					{
						using (var repo = PatientManagmentRepositoryFactory.Invoke())
						{
							_desktopServerId = repo.GetServerId();
						}
					}
					return _desktopServerId;
				}
			}
		}
		private Guid _remoteServerId;
		/// <summary>
		/// Read-only from outside; filled only by the RemotePatientData setter and reset by Logout.
		/// </summary>
		public Guid RemoteServerId
		{
			get
			{
				return _remoteServerId;
			}
		}
		/// <summary>
		/// Assigning a non-null store reads its server id and restarts the background sync thread.
		/// Assigning null stops that thread, which is what makes IsOffline true.
		/// </summary>
		public IT.IPatientData RemotePatientData
		{
			get { return _remotePatientData; }
			set
			{
				_remotePatientData = value;
				if (_remotePatientData != null)
				{
					// The store's ServerInfo is preferred; the stored ServerId parameter is used
					// only when ServerInfo reports Guid.Empty.
					_remoteServerId = RemotePatientData.GetServerInfo().ServerId;
					if (_remoteServerId == Guid.Empty)
					{
						// Guid.Parse throws when the parameter text is not a valid Guid; the
						// exception leaves the setter before the thread is started.
						_remoteServerId = Guid.Parse(RemotePatientData.GetParameterValue(Parameters.ServerId));
					}
					// Any previous thread is stopped first, so at most one sync loop runs per
					// instance. Stopping can block for up to 60 seconds.
					_StopRemoteSyncThread();
					_remoteSyncThread = new Thread(_RemoteSyncThread);
					_remoteSyncThread.Start();
				}
				else
				{
					_StopRemoteSyncThread();
				}
			}
		}
		/// <summary>
		/// Clears the loop flag, then waits up to 60000 ms (60 seconds) for the thread to finish
		/// its current pass. On timeout it logs an error and aborts the thread. Exceptions from
		/// Join or Abort are swallowed, and the field is nulled in every case.
		/// </summary>
		private void _StopRemoteSyncThread()
		{
			_remoteasyncrun = false;
			if (_remoteSyncThread != null)
			{
				try
				{
					if (!_remoteSyncThread.Join(60000))
					{
						_logger.Error("Failed to close _remoteSyncThread");
						_remoteSyncThread.Abort();
					}
				}
				catch { }
			}
			// Nulling the field makes a second call a no-op apart from clearing the flag, as
			// happens when Logout stops the thread and then assigns null to RemotePatientData.
			_remoteSyncThread = null;
		}
		/// <summary>
		/// Body of the background thread started by the RemotePatientData setter. It runs until
		/// _remoteasyncrun turns false and turns queued requests into TriggerSync events.
		/// </summary>
		private void _RemoteSyncThread()
		{
			// Set again at the start of the thread because the preceding _StopRemoteSyncThread
			// call left the flag false.
			_remoteasyncrun = true;
			while (_remoteasyncrun)
			{
				try
				{
					bool needsSync = false;
					string ret;
					// Drains the whole queue before acting. For example, three entries enqueued
					// within one second lead to three debug lines but only one _SendTriggerSync.
					while (_triggerSyncQueue.TryDequeue(out ret))
					{
						needsSync = true;
						_logger.Debug("Remote Database Sync command: " + ret);
					}
					if (needsSync)
						_SendTriggerSync();
					// One-second poll interval; it also bounds how long a stop request waits for
					// the thread to notice the cleared flag, unless a trigger handler is still
					// running.
					Thread.Sleep(1000);
				}
				catch (Exception ex)
				{

					// Errors, including exceptions from TriggerSync handlers, are logged and the
					// loop continues, so a single failure does not end the thread.
					_logger.Error(ex);
				}
			}
		}


		/// <summary>
		/// When true, administrative writes (beds, roles, users, report and exam types, workflow
		/// states and so on) go straight to the local store, with no connection check and no sync
		/// trigger.
		/// </summary>
		public bool IsStandalone { get; set; }

		/// <summary>
		/// Raised only by _SendTriggerSync and only while a remote store is set. Handlers run
		/// synchronously on the calling thread, which may be a request thread or the background
		/// sync thread.
		/// </summary>
		public event EventHandler TriggerSync;
		#endregion Public Members

		#region private members
		/// <summary>
		/// Parses the cached strings with System.Version. A store that is neither cached case leads
		/// to NotImplementedException. The desktop branch has no null check, so GetServerVersion
		/// must have filled _desktopServerVersion before this is called.
		/// </summary>
		private Version _GetServerVersion(IT.IPatientData patientData)
		{
			if (patientData == DesktopPatientData)
			{
				return new Version(_desktopServerVersion);
			}
			if (patientData == RemotePatientData && _remoteServerVersion != null)
			{
				return new Version(_remoteServerVersion);
			}
			throw new NotImplementedException();
		}
		/// <summary>
		/// The server store while connected, otherwise the local one. Methods that have no
		/// ownership rule of their own use this choice.
		/// </summary>
		private IT.IPatientData _DefaultPatientData
		{
			get
			{
				return RemotePatientData != null ? RemotePatientData : DesktopPatientData;
			}
		}
		/// <summary>
		/// Settable, so DesktopServerId can read the server id through another repository. The
		/// default builds PatientEntities from ConnectionStringHelper.ConnectionString.
		/// </summary>
		public Func<IT.IPatientManagementRepository> PatientManagmentRepositoryFactory { get; set; } =
			() => new PatientEntities(ConnectionStringHelper.ConnectionString);
		#endregion

		#region IDualPatientData Members
		/// <summary>
		/// This public LastSuccessfulServerSync should only be updated internal
		/// to facilitate alerts is Acquire_UI rather than a unneccessary large DateTimeChangeDto
		/// </summary>
		public DateTime LastSuccessfulServerSync { get; set; } = DateTime.MinValue;
		#endregion IDualPatientData Members

		#region constructor
		/// <summary>
		/// Neither store is set here. Callers must assign DesktopPatientData, and RemotePatientData
		/// when a server is reachable, before routing works. clientLogics supplies the TaskManager
		/// and receives sync fault reports.
		/// </summary>
		public DualPatientData(IClientLogics clientLogics)
		{
			_clientLogics = clientLogics;
			_compression = new CompressionLogics(10);
		}
		#endregion constructor

		#region private method
		/// <summary>
		/// All compressed buffers handled in this class pass through this helper, with offset 0,
		/// before deserialization.
		/// </summary>
		private byte[] _Decompress(byte[] buffer)
		{
			return _compression.Decompress(buffer, 0);
		}
		#endregion private method

		#region members not to be delegated

		public bool IsCompatible(string version)
		{
			return _ErrorHandler<bool>(() =>
				{
					throw new NotImplementedException();
				});
		}
		/// <summary>
		/// Asks both stores and caches both answers for _GetServerVersion. The remote version is
		/// returned when connected, and the local one otherwise. Because of the null-conditional
		/// calls, a store that is not set caches null instead of throwing.
		/// </summary>
		public string GetServerVersion()
		{
			return _ErrorHandler(() =>
				{
					_desktopServerVersion = DesktopPatientData?.GetServerVersion();
					_remoteServerVersion = RemotePatientData?.GetServerVersion();
					return _remoteServerVersion ?? _desktopServerVersion;

				}
			);
		}
		/// <summary>
		/// Standard routing for administrative writes: local when standalone; otherwise
		/// _ValidateRemote requires a connection, the server performs the write, and
		/// _SendTriggerSync follows so the change flows back to the local copy at the next sync.
		/// </summary>
		public bool DeleteBed(Guid bedId)
		{
			return _ErrorHandler(() =>
			{
				if (IsStandalone)
					return DesktopPatientData.DeleteBed(bedId);

				_ValidateRemote();
				var res = RemotePatientData.DeleteBed(bedId);
				_SendTriggerSync();
				return res;
			});
		}
		/// <summary>
		/// A null or empty array returns true without touching any store. More than one exam throws
		/// NotSupportedException. A single exam is routed by ownership.
		/// </summary>
		public bool DeleteExams(IT.Exam[] exams)
		{
			return _ErrorHandler(() =>
			{
				if (exams == null || exams.Length == 0)
					return true;

				if (exams.Length > 1)
					throw new NotSupportedException("Can't delete more than 1 exam at a time!");

				// IsLocal reads the exam from the local store; an exam missing there counts as
				// foreign and is sent to the server.
				if (IsLocal(exams[0].ExamId))
					return DesktopPatientData.DeleteExams(exams);

				_ValidateRemote();

				var res = RemotePatientData.DeleteExams(exams);
				_SendTriggerSync();
				return res;
			});
		}

		/// <summary>
		/// Ownership routing: an exam owned by this machine is deleted locally with no sync
		/// trigger. Any other exam needs a connection and is followed by a trigger.
		/// </summary>
		public bool DeleteExam(Guid examId)
		{
			return _ErrorHandler(() =>
			{
				if (IsLocal(examId))
					return DesktopPatientData.DeleteExam(examId);

				_ValidateRemote();
				var res = RemotePatientData.DeleteExam(examId);
				_SendTriggerSync();
				return res;
			});
		}
		/// <summary>
		/// Same ownership routing as DeleteExam, applied to the exam's data.
		/// </summary>
		public bool DeleteExamData(Guid examId)
		{
			return _ErrorHandler(() =>
			{
				if (IsLocal(examId))
					return DesktopPatientData.DeleteExamData(examId);

				_ValidateRemote();
				var res = RemotePatientData.DeleteExamData(examId);
				_SendTriggerSync();
				return res;
			});
		}
		/// <summary>
		/// Standard administrative write routing, as described at DeleteBed.
		/// </summary>
		public bool DeleteExamType(Guid examTypeId)
		{
			return _ErrorHandler(() =>
			{
				if (IsStandalone)
					return DesktopPatientData.DeleteExamType(examTypeId);

				_ValidateRemote();
				var res = RemotePatientData.DeleteExamType(examTypeId);
				_SendTriggerSync();
				return res;
			});

		}
		public bool DeletePatientApplication(Guid patientApplicationId)
		{
			return _ErrorHandler<bool>(() =>
			{ throw new NotImplementedException(); });
		}
		public bool DeleteReportField(string ReportFieldId)
		{
			return _ErrorHandler<bool>(() =>
			{ throw new NotImplementedException(); });
		}
		public bool DeleteReportType(Guid reportTypeId)
		{
			return _ErrorHandler(() =>
			{
				if (IsStandalone)
					return DesktopPatientData.DeleteReportType(reportTypeId);

				_ValidateRemote();
				var res = RemotePatientData.DeleteReportType(reportTypeId);
				_SendTriggerSync();
				return res;
			});

		}
		public bool DeleteRole(Guid roleId)
		{
			return _ErrorHandler(() =>
			{
				if (IsStandalone)
					return DesktopPatientData.DeleteRole(roleId);

				_ValidateRemote();
				var res = RemotePatientData.DeleteRole(roleId);
				_SendTriggerSync();
				return res;
			});

		}
		/// <summary>
		/// Same routing as DeleteBed, without a return value.
		/// </summary>
		public void DeleteUser(Guid userId)
		{
			_ErrorHandler(() =>
			{
				if (IsStandalone)
				{
					DesktopPatientData.DeleteUser(userId);
					return;
				}

				_ValidateRemote();
				RemotePatientData.DeleteUser(userId);
				_SendTriggerSync();
			});

		}
		public bool DeleteUserGroup(Guid userGroupId)
		{
			return _ErrorHandler(() =>
			{
				if (IsStandalone)
					return DesktopPatientData.DeleteUserGroup(userGroupId);

				_ValidateRemote();
				var res = RemotePatientData.DeleteUserGroup(userGroupId);
				_SendTriggerSync();
				return res;

			});

		}
		public Bed[] GetBeds()
		{
			return _ErrorHandler<Bed[]>(() =>
				{ throw new NotImplementedException(); });
		}
		/// <summary>
		/// Not wrapped in _ErrorHandler, so failures are not logged here. The local store is
		/// preferred; the server is asked only when the local store is unset or returns null.
		/// </summary>
		public byte[] GetBeds2()
		{
			return DesktopPatientData?.GetBeds2() ?? RemotePatientData?.GetBeds2();
		}

		public ExamType[] GetExamTypes()
		{
			return _ErrorHandler<ExamType[]>(() =>
				{ throw new NotImplementedException(); });
		}
		/// <summary>
		/// Lookup lists such as exam types, report sections, roles, workflow states and value types
		/// are read from the local copy, which sync keeps in line with the server.
		/// </summary>
		public byte[] GetExamTypes2()
		{
			return _ErrorHandler(() =>
			{
				return DesktopPatientData.GetExamTypes2();
			});
		}
		public ExamType.ExamTypePerspective[] GetPerspectives()
		{
			return _ErrorHandler<ExamType.ExamTypePerspective[]>(() =>
				{ throw new NotImplementedException(); });
		}

		/// <summary>
		/// Perspectives come from the server while connected.
		/// </summary>
		public byte[] GetPerspectives2()
		{
			return _ErrorHandler(() =>
				{

					return _DefaultPatientData.GetPerspectives2();

				});
		}
		public PatientApplication[] GetPatientApplications()
		{
			return _ErrorHandler<PatientApplication[]>(() =>
				{ throw new NotImplementedException(); });
		}
		public byte[] GetPatientApplications2()
		{
			return _ErrorHandler(() =>
				{
					return DesktopPatientData.GetPatientApplications2();
				});
		}
		public IT.Patient[] GetPatients(IT.Patient filter)
		{
			return _ErrorHandler<IT.Patient[]>(() =>
				{ throw new NotImplementedException(); });
		}
		/// <summary>
		/// When connected, the server's buffer is returned unchanged. When offline, local patients
		/// owned by other servers are marked read-only before the buffer is returned.
		/// </summary>
		public byte[] GetPatients2(byte[] filter)
		{
			return _ErrorHandler(() =>
			{
				byte[] buffer;

				// Routing and post-processing both depend on RemotePatientData. It is read again
				// below, so a disconnect between the two reads changes which branch runs.
				if (RemotePatientData != null)
				{
					buffer = RemotePatientData.GetPatients2(filter);
				}
				else
				{
					buffer = DesktopPatientData.GetPatients2(filter);
				}

				if (RemotePatientData != null)
					return buffer;

				// A null or empty buffer is returned as it is, without decompression.
				if (buffer != null && buffer.Length > 0)
				{
					bool needsCompress = false;
					// Example: the local store returns three patients, one of them with a foreign
					// ServerId. That one gets CanModify = false, and the list is re-serialized and
					// recompressed.
					var patients = Tools.DataContractDeserialize<IT.Patient[]>(_Decompress(buffer));
					foreach (var patient in patients)
					{
						if (patient.ServerId != _desktopServerId)
						{
							needsCompress = true;
							patient.CanModify = false;
						}
					}
					// If every patient belongs to this machine, the original compressed bytes are
					// returned without re-encoding.
					if (needsCompress)
					{
						buffer = Tools.DataContractSerialize<IT.Patient[]>(patients);

						//compress
						buffer = _compression.Compress(buffer);
					}
				}

				return buffer;
			});

		}
		public IT.ReportCalculator[] GetReportCalculators()
		{
			return _ErrorHandler<IT.ReportCalculator[]>(() =>
				{ throw new NotImplementedException(); });
		}
		public byte[] GetReportCalculators2()
		{
			return _ErrorHandler(() =>
				{
					return DesktopPatientData.GetReportCalculators2();
				});
		}
		public IT.ReportSection[] GetReportSections()
		{
			return _ErrorHandler<IT.ReportSection[]>(() =>
				{ throw new NotImplementedException(); });
		}
		public byte[] GetReportSections2()
		{
			return _ErrorHandler(() =>
				{
					return DesktopPatientData.GetReportSections2();
				});
		}
		public ReportType[] GetReportTypes()
		{
			return _ErrorHandler<ReportType[]>(() =>
				{ throw new NotImplementedException(); });
		}
		public byte[] GetReportTypes2()
		{
			return _ErrorHandler(() =>
				{

					return _DefaultPatientData.GetReportTypes2();
				});
		}
		public byte[] GetReportTypeTemplate(Guid ReportTypeId)
		{
			return _ErrorHandler<byte[]>(() =>
				{ throw new NotImplementedException(); });
		}
		public byte[] GetReportTypeTemplate2(Guid reportTypeId)
		{
			return _ErrorHandler(() =>
				{
					return _DefaultPatientData.GetReportTypeTemplate2(reportTypeId);
				});
		}
		public ReportTypeImage[] GetReportTypeImages(Guid ReportTypeId)
		{
			return _ErrorHandler<ReportTypeImage[]>(() =>
				{ throw new NotImplementedException(); });
		}
		public byte[] GetReportTypeImages2(Guid reportTypeId)
		{
			return _ErrorHandler(() =>
				{
					return _DefaultPatientData.GetReportTypeImages2(reportTypeId);
				});
		}
		public ReportTypeImage GetReportTypeFullImage(string imageName)
		{
			return _ErrorHandler<ReportTypeImage>(() =>
				{ throw new NotImplementedException(); });
		}
		public byte[] GetReportTypeFullImage2(string imageName)
		{
			return _ErrorHandler<byte[]>(() =>
				{ throw new NotImplementedException(); });
		}
		public bool IsReportFieldInUse(string reportFieldId)
		{
			return _ErrorHandler<bool>(() =>
				{ throw new NotImplementedException(); });
		}
		public bool IsImageInDb(string imageName)
		{
			return _ErrorHandler<bool>(() =>
				{ throw new NotImplementedException(); });
		}
		public ReportValueType[] GetReportValueTypes()
		{
			return _ErrorHandler<ReportValueType[]>(() =>
				{ throw new NotImplementedException(); });
		}
		public byte[] GetReportValueTypes2()
		{
			return _ErrorHandler(() =>
				{
					return DesktopPatientData.GetReportValueTypes2();
				});
		}
		public Role[] GetRoles()
		{
			return _ErrorHandler<Role[]>(() =>
				{ throw new NotImplementedException(); });
		}
		public byte[] GetRoles2()
		{
			return _ErrorHandler(() =>
				{
					return DesktopPatientData.GetRoles2();
				});
		}
		public WorkflowState[] GetWorkflowStates()
		{
			return _ErrorHandler<WorkflowState[]>(() =>
				{ throw new NotImplementedException(); });
		}
		public byte[] GetWorkflowStates2()
		{
			return _ErrorHandler(() =>
				{
					return DesktopPatientData.GetWorkflowStates2();
				});
		}
		public UserGroup[] GetUserGroups()
		{
			return _ErrorHandler<UserGroup[]>(() =>
				{ throw new NotImplementedException(); });
		}
		/// <summary>
		/// Users and user groups are read from the local copy through the backing field.
		/// </summary>
		public byte[] GetUserGroups2()
		{
			return _ErrorHandler(() =>
				{
					return _desktopPatientData.GetUserGroups2();
				});
		}
		public User[] GetUsers()
		{
			return _ErrorHandler<User[]>(() =>
				{ throw new NotImplementedException(); });
		}
		public byte[] GetUsers2()
		{
			return _ErrorHandler(() =>
				{
					return _desktopPatientData.GetUsers2();
				});
		}

		public VisitView[] GetVisitViews(VisitViewFilter filter)
		{
			return _ErrorHandler<VisitView[]>(() =>
					{ throw new NotImplementedException(); });
		}

		public byte[] GetVisitViews2(byte[] filter)
		{
			return _ErrorHandler<byte[]>(() =>
				{ throw new NotImplementedException(); });
		}

		public VisitView[] GetVisitViewsPagedAndOrdered(VisitViewFilter filter, int resultCount, int pageNumber, string sortedColumnName, bool sortAscending, out int totalPages, out int totalItems)
		{
			totalItems = totalPages = 0;
			return _ErrorHandler<VisitView[]>(() =>
				{ throw new NotImplementedException(); });
		}
		/// <summary>
		/// Not wrapped in _ErrorHandler. The paging out values come from whichever store serves the
		/// query: the server when connected, otherwise the local store.
		/// </summary>
		public byte[] GetVisitViewsPagedAndOrdered2(byte[] filter, int resultCount, int pageNumber, string sortedColumnName, bool sortAscending, out int totalPages, out int totalItems)
		{

			if (RemotePatientData != null)
				return RemotePatientData.GetVisitViewsPagedAndOrdered2(filter, resultCount, pageNumber, sortedColumnName, sortAscending, out totalPages, out totalItems);

			return DesktopPatientData.GetVisitViewsPagedAndOrdered2(filter, resultCount, pageNumber, sortedColumnName, sortAscending, out totalPages, out totalItems);

		}

		public Visit GetVisit(Guid visitId, VisitViewFilter filter)
		{
			return _ErrorHandler<Visit>(() =>
				{ throw new NotImplementedException(); });
		}

		/// <summary>
		/// Builds one visit for display. When connected it prefers the server's copy and overlays
		/// local exam state; when offline it uses the local copy and restricts actions. The result
		/// is serialized and compressed. The read lock keeps this from running during Synchronize.
		/// </summary>
		public byte[] GetVisit2(Guid visitId, byte[] filterBuffer)
		{
			return _ErrorHandler(() =>
				{
					try
					{
						_synchronizationLock.EnterReadLock();
						filterBuffer = _Decompress(filterBuffer);
						// The incoming filter arrives compressed and is deserialized with the To
						// extension.
						var filter = filterBuffer.To<VisitViewFilter>();
						Visit resultVisit = null;

						// Server branch: server errors are only logged, so the local copy can
						// still be returned.
						if (RemotePatientData != null)
						{
							try
							{
								resultVisit = RemotePatientData.GetVisit(visitId, filter);
							}
							catch (Exception ex)
							{
								_logger.Error(ex);
							}

							// Falls back to the local visit when the server returned null or
							// threw.
							if (resultVisit == null)
								resultVisit = DesktopPatientData.GetVisit(visitId, filter);

							// For exams owned by this machine, the local ExamStatus replaces the
							// server's value; if the exam is missing locally, the server value
							// stays.
							foreach (var exam in resultVisit.Exams)
							{
								if (_IsLocal(exam))
								{
									var localexam = DesktopPatientData.GetExam(exam.ExamId);
									if (localexam != null)
									{
										exam.ExamStatus = localexam.ExamStatus;
									}
								}
							}



						}
						else
						{
							resultVisit = DesktopPatientData.GetVisit(visitId, filter);
						}
						// Only the offline path throws here, with the localized connection-lost
						// message, when the local store has no such visit.
						if (resultVisit == null && RemotePatientData == null)
						{
							throw new Exception(Localization.Strings.ConnectionTemporarilyLostErrorMessageString);
						}
						// Offline: no exam can be transferred, every exam is flagged as bedside
						// acquisition, and exams owned by other servers cannot be reviewed.
						if (RemotePatientData == null)
						{
							foreach (var exam in resultVisit.Exams)
							{
								exam.CanTransfer = false;
								exam.IsBedsideAcquisition = true;
								if (!_IsLocal(exam))
								{
									exam.CanReview = false;
								}
							}
						}
						else
						{
							// The status array is matched to exams by the position of each exam id
							// in examids, so one flag per id, in the same order, is expected.
							var examids = resultVisit.Exams.Select(e => e.ExamId).ToList();
							var status = _clientLogics.TaskManager.IsTransferringExams(examids.ToArray());
							foreach (var exam in resultVisit.Exams)
							{
								// Example: ids [A, B] with status [false, true] set B's flag.
								// Because of |=, a flag that is already true is never cleared.
								exam.IsTransferringToServer |= status[examids.IndexOf(exam.ExamId)];
							}

						}

						// The visit is serialized and then compressed, the same encoding the
						// incoming filter used.
						byte[] buffer = Tools.DataContractSerialize(resultVisit);
						return _compression.Compress(buffer);
					}
					finally
					{
						_synchronizationLock.ExitReadLock();
					}
				});
		}
		public ExamWorkflowMovement[] GetMovements(Guid examId)
		{
			return _ErrorHandler<ExamWorkflowMovement[]>(() =>
				{ throw new NotImplementedException(); });
		}

		/// <summary>
		/// Workflow movements come from the server while connected, otherwise from the local store.
		/// </summary>
		public byte[] GetMovements2(Guid examId)
		{
			return _ErrorHandler(() =>
				{
					return ((RemotePatientData == null) ?
							_desktopPatientData.GetMovements2(examId) :
							_remotePatientData.GetMovements2(examId)
							);
				});
		}
		/// <summary>
		/// Reads only the local store. IsLocal and other routing decisions depend on this local
		/// view.
		/// </summary>
		public Exam GetExam(Guid examId)
		{
			return _ErrorHandler(() =>
				{
					return DesktopPatientData.GetExam(examId);
				});
		}
		/// <summary>
		/// Looks the exam up locally first and on the server only when it is missing locally. If
		/// the exam is not already marked as transferring, the task manager is asked whether a
		/// transfer is under way.
		/// </summary>
		public byte[] GetExam2(Guid examId)
		{
			return _ErrorHandler(() =>
				{
					var resultExam = DesktopPatientData.GetExam(examId);

					if (resultExam == null && RemotePatientData != null)
						resultExam = RemotePatientData.GetExam(examId);

					if (resultExam != null && !resultExam.IsTransferringToServer)
					{
						try
						{
							// A task-manager failure is logged and swallowed, so the exam is still
							// returned without the transfer flag.
							resultExam.IsTransferringToServer |= _clientLogics.TaskManager.IsTransferringExam(examId);
						}
						catch (Exception ex)
						{
							_logger.Error("Failed to get IsTransferringToServer Status.", ex);
						}
					}
					var xmlbuffer = Tools.DataContractSerialize(resultExam);

					return _compression.Compress(xmlbuffer);

				});
		}
		public Visit[] GetVisitFromPatientId(Guid patientId, bool newVisit, bool includeExams)
		{
			return _ErrorHandler<Visit[]>(() =>
				{ throw new NotImplementedException(); });
		}
		/// <summary>
		/// The read happens under the read lock, and the sync trigger is raised only after the lock
		/// has been released.
		/// </summary>
		public virtual byte[] GetVisitFromPatientId2(Guid patientId, bool newVisit, bool includeExams)
		{
			return _ErrorHandler(() =>
			{
				byte[] buffer;
				try
				{
					_synchronizationLock.EnterReadLock();

					buffer = _desktopPatientData.GetVisitFromPatientId2(patientId, newVisit, includeExams);

				}

				finally
				{
					_synchronizationLock.ExitReadLock();
				}
				// Raised on every call, even though the visit was read only from the local store.
				_SendTriggerSync();
				return buffer;
			});
		}
		/// <summary>
		/// Chooses the source by whether the patient exists locally. A patient missing locally is
		/// read from the server while connected, and only that path raises a sync trigger.
		/// </summary>
		public virtual byte[] GetVisitFromPatient2(IT.Patient patient, bool newVisit, bool includeExams)
		{
			return _ErrorHandler(() =>
			{
				byte[] buffer = null;
				bool syncTrigger = false;
				try
				{
					_synchronizationLock.EnterReadLock();

					// The lookup uses only PatientId from the supplied patient object.
					var localpat = DesktopPatientData.GetPatient(patient.PatientId);

					if (RemotePatientData != null && localpat == null)
					{
						//Assume the Patient is on the Remote Server
						_ValidateRemote();
						buffer = RemotePatientData.GetVisitFromPatientId2(patient.PatientId, newVisit, includeExams);
						syncTrigger = true;

					}
					else
						buffer = DesktopPatientData.GetVisitFromPatientId2(patient.PatientId, newVisit, includeExams);
				}
				finally
				{
					_synchronizationLock.ExitReadLock();
				}
				// The trigger is raised after the read lock has been released.
				if (syncTrigger)
					_SendTriggerSync();
				return buffer;
			});
		}

		public virtual Visit[] GetVisitFromPatient(IT.Patient patient, bool newVisit, bool includeExams)
		{
			return _ErrorHandler<Visit[]>(() =>
				{ throw new NotImplementedException(); });
		}

		/// <summary>
		/// Standard administrative write routing, as described at DeleteBed.
		/// </summary>
		public void InsertBed(Bed bed)
		{
			_ErrorHandler(() =>
			{
				if (IsStandalone)
				{
					DesktopPatientData.InsertBed(bed);
					return;
				}

				_ValidateRemote();
				RemotePatientData.InsertBed(bed);
				_SendTriggerSync();
			});
		}
		/// <summary>
		/// The bed assigned to a computer comes from the server while connected.
		/// </summary>
		public string GetActiveBedNameForComputer(string computerName)
		{
			return _ErrorHandler(() =>
			{
				return ((RemotePatientData == null) ?
							DesktopPatientData.GetActiveBedNameForComputer(computerName) :
							RemotePatientData.GetActiveBedNameForComputer(computerName)
							);
			});
		}

		/// <summary>
		/// Logs exam.Id before the handler, so a null exam throws there without being logged. The
		/// insert runs under the read lock. Offline, the local insert returns directly without a
		/// trigger; connected, the server inserts, and the trigger follows once the lock has been
		/// released.
		/// </summary>
		public virtual bool InsertExam(Exam exam)
		{
			_logger.Info("InsertExam = " + exam.Id);
			return _ErrorHandler(() =>
			{
				bool res = false;
				try
				{
					_synchronizationLock.EnterReadLock();

					var localvisit = DesktopPatientData.GetVisit(exam.VisitId, new VisitViewFilter());

					if (RemotePatientData == null)
					{
						return DesktopPatientData.InsertExam(exam);
					}

					// Only reached with a connection, because the offline case returned above.
					_ValidateRemote();

					res = RemotePatientData.InsertExam(exam);
				}
				finally
				{
					_synchronizationLock.ExitReadLock();
				}
				_SendTriggerSync();
				return res;
			});
		}

		public void InsertExamType(ExamType examType)
		{
			_ErrorHandler(() =>
			{
				if (IsStandalone)
				{
					DesktopPatientData.InsertExamType(examType);
					return;
				}

				_ValidateRemote();
				RemotePatientData.InsertExamType(examType);
				_SendTriggerSync();
			});
		}

		/// <summary>
		/// New patients are always created in the local store, under the read lock, and the trigger
		/// asks for them to be pushed to the server.
		/// </summary>
		public virtual bool InsertPatient(IT.Patient patient)
		{
			return _ErrorHandler(() =>
			{
				bool res = false;

				try
				{
					_synchronizationLock.EnterReadLock();

					res = _desktopPatientData.InsertPatient(patient);

				}
				finally
				{
					_synchronizationLock.ExitReadLock();
				}
				_SendTriggerSync();
				return res;
			});

		}

		public void DeletePatient(Guid patientId)
		{
			_ErrorHandler(() =>
			{
				// A patient owned by this machine is deleted locally without a sync. A patient
				// missing locally is deleted on the server.
				if (DesktopPatientData.GetPatient(patientId)?.ServerId == _desktopServerId)
				{
					DesktopPatientData.DeletePatient(patientId);
					return;
				}

				// This is also reached when the local copy carries another server's id. Without a
				// connection _ValidateRemote throws InvalidOperationException.
				_ValidateRemote();
				RemotePatientData.DeletePatient(patientId);
				_SendTriggerSync();
			});
		}

		public void InsertPatientApplication(PatientApplication patientApplication)
		{
			_ErrorHandler(() =>
				{ throw new NotImplementedException(); });
		}
		public void InsertReportField(ReportField ReportField)
		{
			_ErrorHandler(() =>
				{ throw new NotImplementedException(); });
		}
		public void InsertReportResult(ReportResult reportResult)
		{
			_ErrorHandler(() =>
			{
				if (IsStandalone)
				{
					DesktopPatientData.InsertReportResult(reportResult);
					return;
				}

				_ValidateRemote();
				RemotePatientData.InsertReportResult(reportResult);
				_SendTriggerSync();
			});
		}
		public void InsertReportType(ReportType reportType)
		{
			_ErrorHandler(() =>
			{
				if (IsStandalone)
				{
					DesktopPatientData.InsertReportType(reportType);
					return;
				}

				_ValidateRemote();
				RemotePatientData.InsertReportType(reportType);
				_SendTriggerSync();
			});
		}
		public void InsertReportTypeImage(ralvaTra.Patient.Data.ReportTypeImage reportTypeImage)
		{
			_ErrorHandler(() =>
				{ throw new NotImplementedException(); });
		}
		public void InsertResultToFieldValues(ResultToFieldValue[] resultToFieldValues)
		{
			_ErrorHandler(() =>
				{ throw new NotImplementedException(); });
		}
		public void InsertRole(Role role)
		{
			_ErrorHandler(() =>
			{
				if (IsStandalone)
				{
					DesktopPatientData.InsertRole(role);
					return;
				}

				_ValidateRemote();
				RemotePatientData.InsertRole(role);
				_SendTriggerSync();
			});
		}
		public void InsertWorkflowState(WorkflowState newState)
		{
			_ErrorHandler(() =>
			{
				if (IsStandalone)
				{
					DesktopPatientData.InsertWorkflowState(newState);
					return;
				}

				_ValidateRemote();
				RemotePatientData.InsertWorkflowState(newState);
				_SendTriggerSync();
			});
		}
		public void UpdateWorkflowState(WorkflowState currentState)
		{
			_ErrorHandler(() =>
			{
				if (IsStandalone)
				{
					DesktopPatientData.UpdateWorkflowState(currentState);
					return;
				}

				_ValidateRemote();
				RemotePatientData.UpdateWorkflowState(currentState);
				_SendTriggerSync();
			});
		}
		public bool DeleteWorkflowState(Guid workflowStateId)
		{
			return _ErrorHandler(() =>
			{
				if (IsStandalone)
					return DesktopPatientData.DeleteWorkflowState(workflowStateId);

				_ValidateRemote();
				var res = RemotePatientData.DeleteWorkflowState(workflowStateId);
				_SendTriggerSync();
				return res;
			});
		}
		public void InsertUser(User user)
		{
			_ErrorHandler(() =>
			{
				if (IsStandalone)
				{
					DesktopPatientData.InsertUser(user);
					return;
				}

				_ValidateRemote();
				RemotePatientData.InsertUser(user);
				_SendTriggerSync();
			});
		}
		public void InsertUserGroup(UserGroup userGroup)
		{
			_ErrorHandler(() =>
			{
				if (IsStandalone)
				{
					DesktopPatientData.InsertUserGroup(userGroup);
					return;
				}

				_ValidateRemote();
				RemotePatientData.InsertUserGroup(userGroup);
				_SendTriggerSync();
			});
		}
		public void UpdateBed(Bed currentBed)
		{
			_ErrorHandler(() =>
			{
				if (IsStandalone)
				{
					DesktopPatientData.UpdateBed(currentBed);
					return;
				}

				_ValidateRemote();
				RemotePatientData.UpdateBed(currentBed);
				_SendTriggerSync();
			});
		}

		/// <summary>
		/// Not wrapped in _ErrorHandler. The local store handles the update when the system is
		/// standalone, or when offline and the exam is owned here. While connected, even an exam
		/// owned here is updated on the server, and an offline update of a foreign exam throws in
		/// _ValidateRemote.
		/// </summary>
		public virtual bool UpdateExam(IT.Exam currentExam)
		{
			_logger.Info("UpdateExam = " + currentExam.Id);
			// Example: offline with an exam whose ServerId equals _desktopServerId goes to the
			// local store; the same exam while connected goes to the server, followed by a sync
			// trigger.
			if (IsStandalone || (IsOffline && _IsLocal(currentExam)))
			{
				return DesktopPatientData.UpdateExam(currentExam);
			}

			_ValidateRemote();
			var res = RemotePatientData.UpdateExam(currentExam);
			_SendTriggerSync();
			return res;
		}
		public void UpdateExamType(ExamType currentExamType)
		{
			_ErrorHandler(() =>
			{
				if (IsStandalone)
				{
					DesktopPatientData.UpdateExamType(currentExamType);
					return;
				}

				_ValidateRemote();
				RemotePatientData.UpdateExamType(currentExamType);
				_SendTriggerSync();
			});
		}
		/// <summary>
		/// Same routing rule as UpdateExam, applied to patients, and likewise not wrapped in
		/// _ErrorHandler.
		/// </summary>
		public bool UpdatePatient(IT.Patient currentPatient)
		{
			if (IsStandalone || (IsOffline && _IsLocal(currentPatient) ))
			{
				return DesktopPatientData.UpdatePatient(currentPatient);
			}

			_ValidateRemote();
			var res = RemotePatientData.UpdatePatient(currentPatient);
			_SendTriggerSync();
			return res;
		}
		/// <summary>
		/// True only when no remote store is set; IsStandalone does not affect it.
		/// </summary>
		public bool IsOffline => RemotePatientData == null;
		public void UpdatePatientApplication(PatientApplication currentPatientApplication)
		{
			_ErrorHandler(() =>
				{ throw new NotImplementedException(); });
		}
		public void UpdateReportField(ReportField currentReportField)
		{
			_ErrorHandler(() =>
				{ throw new NotImplementedException(); });
		}

		public void UpdateReportType(ReportType currentReportType)
		{
			_ErrorHandler(() =>
			{
				if (IsStandalone)
				{
					DesktopPatientData.UpdateReportType(currentReportType);
					return;
				}

				_ValidateRemote();
				RemotePatientData.UpdateReportType(currentReportType);
				_SendTriggerSync();
			});
		}
		public void UpdateRole(Role currentRole)
		{
			_ErrorHandler(() =>
			{
				if (IsStandalone)
				{
					DesktopPatientData.UpdateRole(currentRole);
					return;
				}

				_ValidateRemote();
				RemotePatientData.UpdateRole(currentRole);
				_SendTriggerSync();
			});
		}
		public void UpdateUser(User currentUser)
		{
			_ErrorHandler(() =>
			{
				if (IsStandalone)
				{
					DesktopPatientData.UpdateUser(currentUser);
					return;
				}

				_ValidateRemote();
				RemotePatientData.UpdateUser(currentUser);
				_SendTriggerSync();
			});
		}
		/// <summary>
		/// Stores a UserSetting
		/// </summary>
		/// <param name="setting"></param>
		public void UpdateUserSettings(UserSetting setting)
		{
			// Not wrapped in _ErrorHandler. Standalone writes locally; otherwise the server stores
			// the setting, and a sync is triggered.
			if (IsStandalone)
			{
				DesktopPatientData.UpdateUserSettings(setting);
				return;
			}

			_ValidateRemote();
			RemotePatientData.UpdateUserSettings(setting);
			_SendTriggerSync();
		}
		/// <summary>
		/// Search filters are kept in the local store only, with no sync trigger.
		/// </summary>
		public void UpdateSearchFilter(SearchFilter currentSearchFilter)
		{
			_ErrorHandler(() =>
			{
				DesktopPatientData.UpdateSearchFilter(currentSearchFilter);	
			});
		}

		public SearchFilter GetSearchFilter(int Application)
		{
			return _ErrorHandler(() =>
			{
				return DesktopPatientData.GetSearchFilter(Application);
			});
		}

		public byte[] GetSearchFilter2(int Application)
		{
			return _ErrorHandler(() =>
			{
				return DesktopPatientData.GetSearchFilter2(Application);
			});
		}

		public void UpdateUserGroup(UserGroup currentUserGroup)
		{
			_ErrorHandler(() =>
			{
				if (IsStandalone)
				{
					DesktopPatientData.UpdateUserGroup(currentUserGroup);
					return;
				}

				_ValidateRemote();
				RemotePatientData.UpdateUserGroup(currentUserGroup);
				_SendTriggerSync();
			});
		}

		public Guid[] GetPermittedUsers(Guid visitId)
		{
			return _ErrorHandler<Guid[]>(() =>
			{ throw new NotImplementedException(); });
		}

		/// <summary>
		/// Uses the local store when the visit exists there or when no server is connected.
		/// Otherwise the server answers.
		/// </summary>
		public byte[] GetPermittedUsers2(Guid visitId)
		{
			return _ErrorHandler(() =>
			{
				Visit visit = null;
				try
				{
					// An AccessViolationException from the local lookup is logged at debug level
					// and treated as if the visit were not found locally.
					visit = DesktopPatientData.GetVisit(visitId, null);
				}
				catch (AccessViolationException ex)
				{
					_logger.Debug(ex);
				}

				if (visit != null || RemotePatientData == null)
					return DesktopPatientData.GetPermittedUsers2(visitId);


				return RemotePatientData.GetPermittedUsers2(visitId);
			});
		}

		public Guid[] GetPermittedUsersByAccessLevel(Guid visitId, int accessLevel)
		{
			return _ErrorHandler<Guid[]>(() =>
			{ throw new NotImplementedException(); });
		}

		/// <summary>
		/// Like GetPermittedUsers2, but the fallback goes through _DefaultPatientData, which is the
		/// local store again when offline.
		/// </summary>
		public byte[] GetPermittedUsersByAccessLevel2(Guid visitId, int accessLevel)
		{
			return _ErrorHandler(() =>
			{
				try
				{
					var visit = DesktopPatientData.GetVisit(visitId, null);
					if (visit != null)
					{
						return DesktopPatientData.GetPermittedUsersByAccessLevel2(visitId, accessLevel);
					}

				}
				catch (AccessViolationException ex)
				{
					_logger.Debug(ex);
				}

				return _DefaultPatientData.GetPermittedUsersByAccessLevel2(visitId, accessLevel);
			});
		}

		/// <summary>
		/// Requires a server connection. The password changes locally first; a false result there
		/// returns false before the server is touched. The server's own result is ignored, and true
		/// is returned.
		/// </summary>
		public bool ChangePassword(string oldPassword, string newPassword)
		{
			return _ErrorHandler(() =>
			{
				if (RemotePatientData != null)
				{
					//Acquire locally
					if (!DesktopPatientData.ChangePassword(oldPassword, newPassword))
						return false;
					// An exception from the server propagates after the local password has already
					// been changed.
					RemotePatientData.ChangePassword(oldPassword, newPassword);
				}
				else
				{
					// The message is a string key, not localized text.
					throw new InvalidOperationException("CannotChangePasswordNoServerString");
				}
				return true;
			});
		}

		/// <summary>
		/// Resets locally first and then on the server when connected; a local failure prevents the
		/// server call.
		/// </summary>
		public void ResetPassword(Guid userId, string newPassword)
		{
			_ErrorHandler(() =>
			{
				DesktopPatientData.ResetPassword(userId, newPassword);
				if (RemotePatientData != null)
					RemotePatientData.ResetPassword(userId, newPassword);

			});
		}

		public PatientApplicationType[] GetApplicationTypes()
		{
			return _ErrorHandler<PatientApplicationType[]>(() =>
				{ throw new NotImplementedException(); });
		}

		public byte[] GetApplicationTypes2()
		{
			return _ErrorHandler(() =>
				{
					return DesktopPatientData.GetApplicationTypes2();
				});
		}

		/// <summary>
		/// An empty exam id and an exam owned here go to the local store. Any other exam needs a
		/// connection, and the trigger in the finally block runs whether the server call succeeds
		/// or throws.
		/// </summary>
		public System.Guid RequestAccess(System.Guid examId, int requestedAccessLevel)
		{
			return _ErrorHandler(() =>
			{
				if (examId == System.Guid.Empty)
				{
					return DesktopPatientData.RequestAccess(examId, requestedAccessLevel);
				}
				if (IsLocal(examId))
				{
					return DesktopPatientData.RequestAccess(examId, requestedAccessLevel);
				}

				try
				{
					_ValidateRemote();
					return RemotePatientData.RequestAccess(examId, requestedAccessLevel);
				}
				finally
				{
					_SendTriggerSync();
				}
			});
		}

		public Guid RequestAccessWithGivenExpirationDate(Guid examId, int requestedAccessLevel, DateTime experationDate)
		{
			return _ErrorHandler(() =>
			{
				if (examId == System.Guid.Empty)
				{
					return DesktopPatientData.RequestAccessWithGivenExpirationDate(examId, requestedAccessLevel, experationDate);
				}
				if (IsLocal(examId))
				{
					return DesktopPatientData.RequestAccessWithGivenExpirationDate(examId, requestedAccessLevel, experationDate);
				}

				try
				{
					_ValidateRemote();
					return RemotePatientData.RequestAccessWithGivenExpirationDate(examId, requestedAccessLevel, experationDate);
				}
				finally
				{
					_SendTriggerSync();
				}
			});
		}

		/// <summary>
		/// Offline returns Guid.Empty instead of requesting anything locally.
		/// </summary>
		public Guid RequestAccessManualRelease(Guid examId, int requestedAccessLevel)
		{
			return _ErrorHandler(() =>
			{
				if (RemotePatientData != null)
					return RemotePatientData.RequestAccessManualRelease(examId, requestedAccessLevel);
				else
					return Guid.Empty;
			});
		}

		/// <summary>
		/// Released on the server while connected, otherwise in the local store.
		/// </summary>
		public void ReleaseAccess(System.Guid accessCode)
		{
			_ErrorHandler(() =>
			{
				_DefaultPatientData.ReleaseAccess(accessCode);

			});
		}
		public bool DoesUserHaveAccess(Guid examId, AccessLevel access)
		{
			return _ErrorHandler(() =>
			{
				return _DefaultPatientData.DoesUserHaveAccess(examId, access);
			});
		}
		public bool Connected()
		{
			return _ErrorHandler<bool>(() =>
				{ throw new NotImplementedException(); });
		}
		public User GetLoggedInUser()
		{
			return _ErrorHandler<User>(() =>
				{ throw new NotImplementedException(); });
		}
		public byte[] GetLoggedInUser2()
		{
			return _ErrorHandler(() =>
			{
				return DesktopPatientData.GetLoggedInUser2();
			});
		}

		/// <summary>
		/// An exam owned here is moved locally; any other exam is moved on the server when
		/// connected; with no connection an InvalidOperationException carrying a string key is
		/// thrown. A trigger follows either successful path.
		/// </summary>
		public System.Guid[] MoveExamToAnotherPatient(Guid examId, Guid newPatientId, Guid desiredVisitId)
		{
			return _ErrorHandler(() =>
			{
				Guid[] ret;
				if (IsLocal(examId))
				{
					ret = DesktopPatientData.MoveExamToAnotherPatient(examId, newPatientId, desiredVisitId);
				}
				else if (RemotePatientData != null)
				{
					ret = RemotePatientData.MoveExamToAnotherPatient(examId, newPatientId, desiredVisitId);
				}
				else
				{
					throw new InvalidOperationException("CannotMoveRemoteExamString");
				}
				_SendTriggerSync();
				return ret;
			});

		}

		/// <summary>
		/// The local path first stores the target patient and visit locally through the store's
		/// InsertExam2 with a null exam, then moves the exam. This calls the store directly, so
		/// this class's read lock is not taken.
		/// </summary>
		public Guid[] MoveExamToAnotherPatient2(Guid examId, ralvaTra.Patient.Data.Patient newPatient, ralvaTra.Patient.Data.Visit desiredVisit)
		{
			return _ErrorHandler(() =>
			{
				Guid[] ret;
				if (IsLocal(examId))
				{
					// A null desiredVisit becomes Guid.Empty as the visit id in both move calls.
					DesktopPatientData.InsertExam2(newPatient, desiredVisit, null);
					ret = DesktopPatientData.MoveExamToAnotherPatient(examId, newPatient.PatientId, (desiredVisit == null)?Guid.Empty:desiredVisit.VisitId);
				}
				else if (RemotePatientData != null)
				{
					ret = RemotePatientData.MoveExamToAnotherPatient(examId, newPatient.PatientId, (desiredVisit == null) ? Guid.Empty : desiredVisit.VisitId);
				}
				else
				{
					throw new InvalidOperationException("CannotMoveRemoteExamString");
				}
				_SendTriggerSync();
				return ret;
			});
		}

		/// <summary>
		/// Not wrapped in _ErrorHandler. The local store handles it when standalone, or when
		/// offline and the visit is owned here. A visit missing locally counts as not owned, so
		/// offline it reaches _ValidateRemote and throws.
		/// </summary>
		public void UpdateVisitPermissions(Guid visitId, VisitPermission[] permissions)
		{
			if (IsStandalone || (IsOffline && _IsLocal(DesktopPatientData.GetVisit(visitId, null))))
			{
				DesktopPatientData.UpdateVisitPermissions(visitId, permissions);
				return;
			}


			_ValidateRemote();
			// When the server lacks the visit, a trigger is raised before the update as well as
			// after it.
			if (RemotePatientData.GetVisit(visitId, null) == null)
			{
				_SendTriggerSync();
			}

			{
				RemotePatientData.UpdateVisitPermissions(visitId, permissions);
				_SendTriggerSync();
			}
		}
		/// <summary>
		/// Stops the background thread, detaches both stores and clears the cached ids and
		/// versions. It takes the read lock, so it waits for a running Synchronize to finish first.
		/// </summary>
		public void Logout()
		{
			_logger.Debug("Logging out");

			try
			{
				_synchronizationLock.EnterReadLock();

				_StopRemoteSyncThread();
				// The setter does not reset _desktopServerId for null, hence the explicit clear a
				// few lines below.
				DesktopPatientData = null;
				// Assigning null stops the sync thread again; it was already stopped and its field
				// nulled above, so the second stop only clears the flag.
				RemotePatientData = null;
				_remoteServerId = Guid.Empty;
				_desktopServerId = Guid.Empty;
				_desktopServerVersion = null;
				_remoteServerVersion = null;
			}
			finally
			{
				_synchronizationLock.ExitReadLock();
			}
		}
		public ReportResultView[] GetReportResults(Guid examId)
		{
			return _ErrorHandler<ReportResultView[]>(() =>
				{ throw new NotImplementedException(); });
		}
		public ReportResultView[] GetReportResultsVisit(Guid visitId)
		{
			return _ErrorHandler<ReportResultView[]>(() =>
				{ throw new NotImplementedException(); });
		}

		/// <summary>
		/// Connected: every report result from the server is returned. Offline: only results whose
		/// ServerId equals _desktopServerId are kept. Example: results owned by [this machine,
		/// another server, this machine] give two entries.
		/// </summary>
		public byte[] GetReportResults2(Guid examId)
		{
			return _ErrorHandler(() =>
			{
				ReportResultView[] results = new ReportResultView[0];
				if (RemotePatientData != null)
				{
					results = RemotePatientData.GetReportResults(examId);
				}
				else
				{
					results = DesktopPatientData.GetReportResults(examId);
				}
				List<ReportResultView> returnResults = new List<ReportResultView>();

				// Only display locally saved reports
				if (RemotePatientData != null)
				{
					// No filtering while connected.
					returnResults.AddRange(results);
				}
				else
				{
					foreach (ReportResultView result in results)
					{
						if (result.ServerId == _desktopServerId)
						{
							returnResults.Add(result);
						}
					}
				}
				// The list is serialized with the From extension and then compressed, matching the
				// other buffer-returning members.
				byte[] buffer = new byte[0];
				buffer = buffer.From(returnResults.ToArray());
				return _compression.Compress(buffer);
			});
		}
		public byte[] GetReportResultsVisit2(Guid visitId)
		{
			return _ErrorHandler(() =>
			{
				ReportResultView[] results = new ReportResultView[0];
				if (RemotePatientData != null)
				{
					results = RemotePatientData.GetReportResultsVisit(visitId);
				}
				else
				{
					results = DesktopPatientData.GetReportResultsVisit(visitId);
				}
				List<ReportResultView> returnResults = new List<ReportResultView>();

				// Only display locally saved reports
				if (RemotePatientData != null)
				{
					returnResults.AddRange(results);
				}
				else
				{
					foreach (ReportResultView result in results)
					{
						if (result.ServerId == _desktopServerId)
						{
							returnResults.Add(result);
						}
					}
				}
				byte[] buffer = new byte[0];
				buffer = buffer.From(returnResults.ToArray());
				return _compression.Compress(buffer);
			});
		}
		public ReportField[] GetReportFields()
		{
			return _ErrorHandler<ReportField[]>(() =>
				{ throw new NotImplementedException(); });

		}

		/// <summary>
		/// Report fields, report calculators and application types are read from the local copy.
		/// </summary>
		public byte[] GetReportFields2()
		{
			return _ErrorHandler(() =>
				{
					return DesktopPatientData.GetReportFields2();
				});

		}
		/// <summary>
		/// Not wrapped in _ErrorHandler. The new report result id comes back through the out
		/// parameter from whichever store ran the call.
		/// </summary>
		public void StartNewReportGeneration(Guid reportTypeId, Guid examId, string reportName, int version, out Guid reportResultId)
		{
			if (IsStandalone)
			{
				DesktopPatientData.StartNewReportGeneration(reportTypeId, examId, reportName, version, out reportResultId);
				return;
			}

			_ValidateRemote();
			RemotePatientData.StartNewReportGeneration(reportTypeId, examId, reportName, version, out reportResultId);
			_SendTriggerSync();
		}
		public InlineFieldContract[] AddValueToReportFields(Guid reportResultId, InlineFieldContract[] fields, bool newReport)
		{
			return _ErrorHandler<InlineFieldContract[]>(() =>
				{ throw new NotImplementedException(); });
		}
		/// <summary>
		/// Report info is read from the server while connected.
		/// </summary>
		public ReportResult GetReportInfo(Guid ReportResultId)
		{
			return _ErrorHandler(() =>
			{
				return (RemotePatientData == null) ?
							DesktopPatientData.GetReportInfo(ReportResultId) :
							RemotePatientData.GetReportInfo(ReportResultId);
			});

		}
		public byte[] GetReportInfo2(Guid reportResultId)
		{
			return _ErrorHandler<byte[]>(() =>
				{ throw new NotImplementedException(); });

		}
		public ReportResult GetReportResult(Guid ReportResultId)
		{
			return _ErrorHandler<ReportResult>(() =>
				{ throw new NotImplementedException(); });
		}
		/// <summary>
		/// Both branches resolve to the server while connected; offline _DefaultPatientData is the
		/// local store.
		/// </summary>
		public byte[] GetReportResult2(Guid reportResultId)
		{
			return _ErrorHandler(() =>
			{
				return ((RemotePatientData == null) ?
							_DefaultPatientData.GetReportResult2(reportResultId) :
							RemotePatientData.GetReportResult2(reportResultId)
							);
			});

		}
		public double GetReportProgress(Guid ReportResultId)
		{
			return _ErrorHandler<double>(() =>
				{ throw new NotImplementedException(); });

		}
		/// <summary>
		/// Standard administrative write routing, as described at DeleteBed.
		/// </summary>
		public bool DeleteReportResult(Guid reportResultId)
		{
			return _ErrorHandler(() =>
			{
				if (IsStandalone)
					return DesktopPatientData.DeleteReportResult(reportResultId);

				_ValidateRemote();
				var res = RemotePatientData.DeleteReportResult(reportResultId);
				_SendTriggerSync();
				return res;
			});


		}
		/// <summary>
		/// Exam searches through FindExams and FindExams2 only query the local store.
		/// </summary>
		public ExamPatientView[] FindExams(ExamFilter filter)
		{
			return _ErrorHandler(() =>
			{
				return DesktopPatientData.FindExams(filter);
			});
		}
		/// <summary>
		/// Not wrapped in _ErrorHandler. Queries the server when connected, otherwise the local
		/// store, then rewrites per-row flags: offline rows get restricted actions, and connected
		/// rows owned here take their flags from the local exam. A null buffer is returned
		/// unchanged.
		/// </summary>
		public byte[] FindExamsPagedAndOrdered2(byte[] filter, int resultCount, int pageNumber, string sortedColumnName, bool sortAscending, out int totalPages, out int totalItems)
		{

			byte[] buffer;


			if (RemotePatientData != null)
				buffer = RemotePatientData.FindExamsPagedAndOrdered2(filter, resultCount, pageNumber, sortedColumnName, sortAscending, out totalPages, out totalItems);
			else

				buffer = DesktopPatientData.FindExamsPagedAndOrdered2(filter, resultCount, pageNumber, sortedColumnName, sortAscending, out totalPages, out totalItems);

			// Offline: nothing can be transferred, every row is flagged as bedside acquisition,
			// and only rows owned here can be reviewed.
			if (buffer != null && RemotePatientData == null)
			{
				//decompress
				buffer = _Decompress(buffer);

				var results = Tools.DataContractDeserialize<ExamPatientView[]>(buffer);
				foreach (ExamPatientView result in results)
				{
					result.CanTransfer = false;
					result.IsBedsideAcquisition = true;
					result.CanReview = result.ServerId == _desktopServerId;
				}

				buffer = Tools.DataContractSerialize<ExamPatientView[]>(results);

				//compress
				buffer = _compression.Compress(buffer);
			}
			else if (buffer != null && RemotePatientData != null)
			{
				//decompress
				buffer = _Decompress(buffer);

				// Connected: rows owned by other servers keep the server's flags.
				var results = Tools.DataContractDeserialize<ExamPatientView[]>(buffer);
				for (int i = 0; i < results.Length; ++i)
				{
					// For a row owned here, the local exam supplies its acquisition, transfer and
					// capability flags; if the exam is missing locally, the helper leaves the row
					// unchanged.
					if (results[i].ServerId == _desktopServerId)
					{
						var localexam = DesktopPatientData.GetExam(results[i].ExamId);
						_CopyExamPatientViewProperties(results[i], localexam);
					}
				}

				buffer = Tools.DataContractSerialize<ExamPatientView[]>(results);

				//compress
				buffer = _compression.Compress(buffer);
			}
			return buffer;
		}

		/// <summary>
		/// Copies the acquisition, transfer and capability flags from a local exam onto a search
		/// row. A null exam makes it a no-op.
		/// </summary>
		private static void _CopyExamPatientViewProperties(ExamPatientView result, Exam localexam)
		{
			if (localexam != null)
			{
				result.IsBedsideAcquisition = localexam.IsBedsideAcquisition;
				result.IsTransferringToServer = localexam.IsTransferringToServer;
				result.HasVideo = localexam.HasVideo;

				result.CanImportFENVEZA = localexam.CanImportFENVEZA;
				result.CanImportFENVEZAEmpty = localexam.CanImportFENVEZAEmpty;
				result.CanImportFENVEZAExist = localexam.CanImportFENVEZAExist;
				result.CanRemoteControl = localexam.CanRemoteControl;
				result.CanTransfer = localexam.CanTransfer;
				result.CanReview = localexam.CanReview;
				result.CanReview = localexam.CanReview;
			}
		}

		public ExamPatientView[] FindExamsPagedAndOrdered(ExamFilter filter, int resultCount, int pageNumber, string sortedColumnName, bool sortAscending, out int totalPages, out int totalItems)
		{
			totalItems = 0;
			totalPages = 0;

			return _ErrorHandler<ExamPatientView[]>(() =>
			{ throw new NotImplementedException(); });

		}
		/// <summary>
		/// Virtual; by default it searches only the local store.
		/// </summary>
		public virtual byte[] FindExams2(byte[] filter)
		{
			return _ErrorHandler(() =>
			{
				return DesktopPatientData.FindExams2(filter);
			});
		}
		public AtlasExamPatientView[] AtlasFindExams(ExamFilter filter)
		{
			return _ErrorHandler<AtlasExamPatientView[]>(() =>
				{ throw new NotImplementedException(); });
		}
		/// <summary>
		/// The local store serves the query when standalone or offline, otherwise the server.
		/// </summary>
		public FindExamsForBulkOperation_Result[] FindExamsForBulkOperation(FindExamsForBulkOperationParams parameters)
		{
			return _ErrorHandler(() =>
			{
				if (IsStandalone  || IsOffline)
					return DesktopPatientData.FindExamsForBulkOperation(parameters);

				_ValidateRemote();
				return RemotePatientData.FindExamsForBulkOperation(parameters);
			});
		}
		public byte[] FindExamsForBulkOperation2(FindExamsForBulkOperationParams parameters)
		{
			return _ErrorHandler(() =>
			{
				if (IsStandalone || IsOffline)
					return DesktopPatientData.FindExamsForBulkOperation2(parameters);

				_ValidateRemote();
				return RemotePatientData.FindExamsForBulkOperation2(parameters);
			});
		}

		/// <summary>
		/// The ServerId parameter is answered from the local store's live ServerInfo; every other
		/// parameter is read from the local store.
		/// </summary>
		public string GetParameterValue(Guid parameterId)
		{
			return _ErrorHandler(() =>
			{
				if (parameterId == Parameters.ServerId)
					return DesktopPatientData.GetServerInfo().ServerId.ToString();

				return DesktopPatientData.GetParameterValue(parameterId);
			});
		}


		/// <summary>
		/// Only the password-policy and max-idle-time parameters can be written here. Any other id
		/// throws NotImplementedException.
		/// </summary>
		public void SetParameterValue(Guid parameterId, string value)
		{
			_ErrorHandler(() =>
			{
				if (parameterId == Parameters.PasswordPolicyString ||
					parameterId == Parameters.MaxIdleTime)
				{
					// The server is written first when connected, then the local store; a server
					// failure prevents the local write.
					if (RemotePatientData != null)
						RemotePatientData.SetParameterValue(parameterId, value);

					DesktopPatientData.SetParameterValue(parameterId, value);
					return;
				}


				throw new NotImplementedException();
			});
		}

		public IT.Patient GetPatient(Guid patientId)
		{
			return _ErrorHandler<IT.Patient>(() => 
			{ throw new NotImplementedException(); });
		}
		/// <summary>
		/// Served locally when the patient exists locally; otherwise it needs a connection and
		/// reads from the server.
		/// </summary>
		public byte[] GetPatient2(Guid patientId)
		{
			return _ErrorHandler(() =>
			{
				if (DesktopPatientData.GetPatient(patientId) != null)
				{
					return DesktopPatientData.GetPatient2(patientId);
				}


				_ValidateRemote();
				return RemotePatientData.GetPatient2(patientId);
			});
		}
		public AuditTrailType[] GetAuditTrailTypes()
		{
			return _ErrorHandler<AuditTrailType[]>(() =>
				{ throw new NotImplementedException(); });
		}

		public byte[] GetAuditTrailTypes2()
		{
			return _ErrorHandler(() =>
				{
					return DesktopPatientData.GetAuditTrailTypes2();
				});
		}
		public AuditAction[] GetAuditActions()
		{
			return _ErrorHandler<AuditAction[]>(() =>
				{ throw new NotImplementedException(); });
		}
		public byte[] GetAuditActions2()
		{
			return _ErrorHandler(() =>
			{
				return DesktopPatientData.GetAuditActions2();
			});
		}
		public AuditActionView[] FindAuditTrails(AuditTrailFilter filter)
		{
			return _ErrorHandler<AuditActionView[]>(() =>
				{ throw new NotImplementedException(); });
		}

		/// <summary>
		/// Audit trails come from the server while connected.
		/// </summary>
		public byte[] FindAuditTrails2(byte[] filter)
		{
			return _ErrorHandler(() =>
			{
				return _DefaultPatientData.FindAuditTrails2(filter);
			});
		}

		public byte[] FindAuditTrailsEx(byte[] filter)
		{
			return _ErrorHandler(() =>
			{
				return _DefaultPatientData.FindAuditTrailsEx(filter);
			});
		}

		public string GetWorkArea(Guid examId)
		{
			return _ErrorHandler<string>(() =>
				{ throw new NotImplementedException(); });
		}
		public object SetLocalExamPath(System.Guid examId, string examName)
		{
			return _ErrorHandler<object>(() =>
				{ throw new NotImplementedException(); });
		}

		public void SetWorkAreaExamPath(System.Guid examId, string examName)
		{
			_ErrorHandler(() =>
				{ throw new NotImplementedException(); });
		}

		public void UpdateVisit(Visit visit)
		{
			_ErrorHandler(() =>
				{ throw new NotImplementedException(); });
		}
		public WorkflowState[] GetPopulatedWorkflowStates()
		{
			return _ErrorHandler<WorkflowState[]>(() =>
				{ throw new NotImplementedException(); });
		}
		public byte[] GetPopulatedWorkflowStates2()
		{
			return _ErrorHandler(() =>
				{
					return DesktopPatientData.GetPopulatedWorkflowStates2();
				});
		}
		/// <summary>
		/// Standalone systems get a FenmerioException; otherwise the change is made on the server
		/// and a sync is triggered.
		/// </summary>
		public void AddWorkflowStateToExamType(Guid examTypeId, Guid workflowStateId, int workflowOrder)
		{
			_ErrorHandler(() =>
			{
				if (IsStandalone)
					throw new FenmerioException("This operation is not supported on Standalone Acquire system.");
				_ValidateRemote();
				RemotePatientData.AddWorkflowStateToExamType(examTypeId, workflowStateId, workflowOrder);
				_SendTriggerSync();
			});
		}
		/// <summary>
		/// The workflow-order operations here need a connection regardless of IsStandalone.
		/// </summary>
		public void MoveWorkflowState(Guid examTypeId, Guid workflowStateId, WorkflowStateMovement movement)
		{
			_ErrorHandler(() =>
			{
				_ValidateRemote();
				RemotePatientData.MoveWorkflowState(examTypeId, workflowStateId, movement);
				_SendTriggerSync();
			});
		}

		public bool MoveWorkflowState2(Guid examTypeId, Guid workflowStateId, WorkflowStateMovement movement)
		{
			return _ErrorHandler(() =>
			{
				_ValidateRemote();
				var res = RemotePatientData.MoveWorkflowState2(examTypeId, workflowStateId, movement);
				_SendTriggerSync();
				return res;
			});
		}
		public bool RemoveWorkflowStateFromExamType(Guid examTypeId, Guid workflowStateId)
		{
			return _ErrorHandler(() =>
			{
				_ValidateRemote();
				var res = RemotePatientData.RemoveWorkflowStateFromExamType(examTypeId, workflowStateId);
				_SendTriggerSync();
				return res;
			});
		}
		public void UpdateWorkflowStateProperties(Guid examTypeId, Guid workflowStateId, Guid reportTypeId, Guid applicationId)
		{
			_ErrorHandler(() =>
			{
				if (IsStandalone)
				{
					DesktopPatientData.UpdateWorkflowStateProperties(examTypeId, workflowStateId, reportTypeId, applicationId);
					return;
				}

				_ValidateRemote();
				RemotePatientData.UpdateWorkflowStateProperties(examTypeId, workflowStateId, reportTypeId, applicationId);
				_SendTriggerSync();
			});
		}
		/// <summary>
		/// The exam is looked up in the local store. If it is missing there or owned elsewhere, the
		/// server advances it, or, when offline, an exception carrying a string key is thrown. An
		/// exam owned here advances locally. A trigger follows either path.
		/// </summary>
		public void MoveToNextWorkflowState(Guid examId)
		{
			_ErrorHandler(() =>
			{
				var exam = DesktopPatientData.GetExam(examId);
				if (!_IsLocal(exam))
				{
					if (RemotePatientData == null)
						throw new Exception("CantArchiveExamResidesOnServerNotConnectedString");

					RemotePatientData.MoveToNextWorkflowState(examId);
				}
				else
				{
					DesktopPatientData.MoveToNextWorkflowState(examId);
				}
				_SendTriggerSync();
			});
		}
		/// <summary>
		/// Goes to the server while connected, otherwise to the local store, and is followed by a
		/// trigger.
		/// </summary>
		public void MoveToPreviousWorkflowState(Guid examId)
		{
			_ErrorHandler(() =>
			{
				_DefaultPatientData.MoveToPreviousWorkflowState(examId);
				_SendTriggerSync();
			});
		}
		/// <summary>
		/// Under the read lock, the local exam record is first written to the default store and
		/// then prepared there. While connected, this pushes the local state of the exam to the
		/// server before the prepare call.
		/// </summary>
		public virtual void PrepareInstantRecord(Guid examId)
		{
			_ErrorHandler(() =>
			{
				try
				{
					_synchronizationLock.EnterReadLock();

					var exam = DesktopPatientData.GetExam(examId);

					_DefaultPatientData.UpdateExam(exam);
					_DefaultPatientData.PrepareInstantRecord(examId);
				}
				finally
				{
					_synchronizationLock.ExitReadLock();
				}
				// The trigger is raised after the read lock has been released.
				_SendTriggerSync();
			});
		}

		/// <summary>
		/// Compresses the raw document and passes it to UploadDocument2, which expects compressed
		/// bytes. Both methods wrap their work in _ErrorHandler, so a failure is logged twice.
		/// </summary>
		public bool UploadDocument(Guid reportResultId, byte[] document, string extension)
		{
			return _ErrorHandler(() =>
			{
				var compressedDocument = _compression.Compress(document);
				return UploadDocument2(reportResultId, compressedDocument, extension);
			});
		}
		/// <summary>
		/// Standard write routing: local when standalone, otherwise the server, followed by a sync
		/// trigger.
		/// </summary>
		public bool UploadDocument2(Guid reportResultId, byte[] document, string extension)
		{
			return _ErrorHandler(() =>
			{
				if (IsStandalone)
					return DesktopPatientData.UploadDocument2(reportResultId, document, extension);

				_ValidateRemote();
				var res = RemotePatientData.UploadDocument2(reportResultId, document, extension);
				_SendTriggerSync();
				return res;
			});
		}
		public void UploadReportType(Guid reportTypeId, byte[] template)
		{
			_ErrorHandler(() =>
			{
				if (IsStandalone)
				{
					DesktopPatientData.UploadReportType(reportTypeId, template);
					return;
				}

				_ValidateRemote();
				RemotePatientData.UploadReportType(reportTypeId, template);
				_SendTriggerSync();
			});
		}

		public byte[] DownloadDocument(Guid documentId)
		{
			return _ErrorHandler<byte[]>(() =>
				{ throw new NotImplementedException(); });
		}
		/// <summary>
		/// Documents are downloaded from the server while connected.
		/// </summary>
		public byte[] DownloadDocument2(Guid documentId)
		{
			return _ErrorHandler(() =>
				{
					return _DefaultPatientData.DownloadDocument2(documentId);
				});
		}
		public TaskView GetTask(Guid taskId)
		{
			return _ErrorHandler<TaskView>(() =>
				{ throw new NotImplementedException(); });
		}

		/// <summary>
		/// Combines both stores with OR. A server failure is logged as a warning and counts as
		/// false, and a missing local store is skipped. Example: server throws, local returns true,
		/// result is true.
		/// </summary>
		public bool IsTaskUpdatePending()
		{
			return _ErrorHandler(() =>
			{
				_logger.Debug("IsTaskUpdatePending Called");
				bool pendingUpdate = false;
				try
				{
					if (RemotePatientData != null)
					{
						_logger.Debug("Calling Remote IsTaskUpdatePending Called");
						pendingUpdate |= RemotePatientData.IsTaskUpdatePending();
					}
				}
				catch (Exception e)
				{
					_logger.Warn(e);
				}

				if (DesktopPatientData == null)
					return pendingUpdate;

				_logger.Debug("Calling Local IsTaskUpdatePending Called");
				return pendingUpdate | DesktopPatientData.IsTaskUpdatePending();
			});
		}

		public TaskProgressView[] GetVisibleTasksForCurrentUser(bool onlyPendingUpdate)
		{
			return _ErrorHandler<TaskProgressView[]>(() =>
				{ throw new NotImplementedException(); });
		}

		/// <summary>
		/// Merges the local list with the server's list and returns them compressed. A server
		/// failure is logged, and only the local tasks are returned. Duplicates are not removed, so
		/// a task known to both stores appears twice.
		/// </summary>
		public byte[] GetVisibleTasksForCurrentUser2(bool onlyPendingUpdate)
		{
			return _ErrorHandler(() =>
			{
				var tasksToReturn = new List<TaskProgressView>();
				// The null-conditional call lets this work when no local store is set.
				TaskProgressView[] tasks = DesktopPatientData?.GetVisibleTasksForCurrentUser(onlyPendingUpdate);
				if (tasks != null)
					tasksToReturn.AddRange(tasks);

				byte[] buffer = new byte[0];
				try
				{
					if (RemotePatientData != null)
					{
						buffer = RemotePatientData.GetVisibleTasksForCurrentUser2(onlyPendingUpdate);
						buffer = _Decompress(buffer);
						tasks = Toolbox.Utils.ByteExtensions.To<TaskProgressView[]>(buffer);
						if (tasks != null)
							tasksToReturn.AddRange(tasks);
					}
				}
				catch (Exception ex)
				{
					_logger.Error(ex);
				}
				buffer = buffer.From(tasksToReturn.ToArray());
				return _compression.Compress(buffer);
			});

		}

		/// <summary>
		/// The server is updated first when connected, then the local store; a server failure
		/// prevents the local update.
		/// </summary>
		public void HideTaskForUser(Guid taskId, Guid userId)
		{
			_ErrorHandler(() =>
			{
				if (RemotePatientData != null)
				{
					RemotePatientData.HideTaskForUser(taskId, userId);
				}
				DesktopPatientData.HideTaskForUser(taskId, userId);
			});

		}

		/// <summary>
		/// The userId argument is not passed on; both stores receive the parameterless
		/// HideAllCompletedTasksForUser2, the server first when connected.
		/// </summary>
		public void HideAllCompletedTasksForUser(Guid userId)
		{
			_ErrorHandler(() =>
			{
				if (RemotePatientData != null)
				{
					RemotePatientData.HideAllCompletedTasksForUser2();
				}

				DesktopPatientData.HideAllCompletedTasksForUser2();
			});

		}

		/// <summary>
		/// Goes to the server while connected, otherwise to the local store.
		/// </summary>
		public void HideAllCompletedTasksForUser2()
		{
			_ErrorHandler(() =>
			{

				_DefaultPatientData.HideAllCompletedTasksForUser2();
			});

		}

		/// <summary>
		/// Each store is tried independently, and each failure is logged and swallowed. A failure
		/// in one does not stop the other, and the caller never receives an exception.
		/// </summary>
		public void CancelTask(Guid taskId)
		{
			_ErrorHandler(() =>
			{
				try
				{
					DesktopPatientData.CancelTask(taskId);
				}
				catch (Exception ex)
				{
					_logger.Error(ex);
				}
				try
				{
					if (RemotePatientData != null)
					{
						RemotePatientData.CancelTask(taskId);
					}
				}
				catch (Exception ex)
				{
					_logger.Error(ex);
				}
			});

		}

		/// <summary>
		/// Not wrapped in _ErrorHandler. When offline it pings the local store, so a true result
		/// does not mean a server is reachable.
		/// </summary>
		public bool Ping()
		{
			return _DefaultPatientData.Ping();
		}

		/// <summary>
		/// Port values come from the server while connected, otherwise from the local store; not
		/// wrapped in _ErrorHandler.
		/// </summary>
		public void GetSignumPorts(out int intranetReaderPort, out int internetReaderPort, out int intranetRecorderPort, out int internetRecorderPort)
		{
			_DefaultPatientData.GetSignumPorts(out intranetReaderPort, out internetReaderPort, out intranetRecorderPort, out internetRecorderPort);
		}

		public ExamsToScheduleView[] GetScheduleExams(DateTime from, DateTime to, int start, int count)
		{
			return _ErrorHandler<ExamsToScheduleView[]>(() =>
				{ throw new NotImplementedException(); });
		}
		public ExamsToScheduleView[] GetScheduleExamsFromExamId(Guid examId, DateTime from, DateTime to, int count, out int start)
		{
			start = 0;
			return _ErrorHandler<ExamsToScheduleView[]>(() =>
				{ throw new NotImplementedException(); });
		}
		public int GetUnScheduledExamsNumberOfPages(int examsPerPage)
		{
			return _ErrorHandler<int>(() =>
				{ throw new NotImplementedException(); });
		}
		/// <summary>
		/// Scheduling is written locally and then triggers a sync.
		/// </summary>
		public void ScheduleExam(Guid examId, Guid bedId, DateTime scheduledDate)
		{
			_ErrorHandler(() =>
			{
				DesktopPatientData.ScheduleExam(examId, bedId, scheduledDate);
				_SendTriggerSync();
			});
		}
		public void PublishReport(Guid reportResultId, byte[] flowDocument, Guid publishedById, out Guid publishedReportResultId)
		{
			publishedReportResultId = Guid.Empty;
			_ErrorHandler(() =>
				{ throw new NotImplementedException(); });
		}
		/// <summary>
		/// Standard write routing, as described at DeleteBed.
		/// </summary>
		public Guid PublishWordReport(Guid reportResultIdToPublish)
		{
			return _ErrorHandler(() =>
			{
				if (IsStandalone)
					return DesktopPatientData.PublishWordReport(reportResultIdToPublish);

				_ValidateRemote();
				var res = RemotePatientData.PublishWordReport(reportResultIdToPublish);
				_SendTriggerSync();
				return res;
			});
		}
		public Modality[] GetModalities()
		{
			return _ErrorHandler<Modality[]>(() =>
				{ throw new NotImplementedException(); });
		}

		public byte[] GetModalities2()
		{
			return _ErrorHandler(() =>
			{
				return DesktopPatientData.GetModalities2();
			});
		}
		public FileFormat[] GetFileFormats()
		{
			return _ErrorHandler<FileFormat[]>(() =>
				{ throw new NotImplementedException(); });
		}

		public byte[] GetFileFormats2()
		{
			return _ErrorHandler(() =>
			{
				return DesktopPatientData.GetFileFormats2();
			});
		}
		public Guid PruneExam(Guid examId, bool deleteOriginal)
		{
			return _ErrorHandler<Guid>(() =>
				{ throw new NotImplementedException(); });
		}
		public Guid PruneExamByEventTypes(Guid examId, PruneInfo[] pruneInfo, bool deleteOriginal)
		{
			return _ErrorHandler<Guid>(() =>
				{ throw new NotImplementedException(); });
		}
		public Guid PruneExamByPruneInfos(Guid examId, PruneInfo2[] pruneInfos, bool deleteOriginal)
		{
			throw new NotSupportedException("Use PruneExamByPruneInfos2 instead");
		}
		/// <summary>
		/// An exam owned here is pruned locally and any other exam on the server; with no
		/// connection an InvalidOperationException carrying a string key is thrown. No sync trigger
		/// follows.
		/// </summary>
		public Guid PruneExamByPruneInfos2(Guid examId, PruneInfo3[] pruneInfos, bool deleteOriginal)
		{
			return _ErrorHandler(() =>
			{
				if (IsLocal(examId))
				{
					return DesktopPatientData.PruneExamByPruneInfos2(examId, pruneInfos, deleteOriginal);
				}
				else if (RemotePatientData != null)
				{
					return RemotePatientData.PruneExamByPruneInfos2(examId, pruneInfos, deleteOriginal);
				}
				else
				{
					throw new InvalidOperationException("CannotPerformOperationRemoteExamNotConnectedString");
				}
			});

		}
		/// <summary>
		/// Same three-way routing as PruneExamByPruneInfos2, but not wrapped in _ErrorHandler.
		/// </summary>
		public Guid SaveExamAs(Guid examId, SaveAsInfo saveAsInfo)
		{
			if (IsLocal(examId))
			{
				return DesktopPatientData.SaveExamAs(examId, saveAsInfo);
			}
			else if (RemotePatientData != null)
			{
				return RemotePatientData.SaveExamAs(examId, saveAsInfo);
			}
			else
			{
				throw new InvalidOperationException("CannotPerformOperationRemoteExamNotConnectedString");
			}
		}

		public void SendExamAccessEmail(string emailAddress, AccessLevel accessLevel, Guid examId, DateTime timeStamp, DateTime expiryDate, string message)
		{
			_ErrorHandler(() =>
				{ throw new NotImplementedException(); });
		}

		/// <summary>
		/// Import capacity is checked on the server while connected.
		/// </summary>
		public bool CanImportFile(ulong dataFileSize, ulong extraFilesTotalSize, bool includeConversion)
		{
			return _ErrorHandler(() =>
			{
				return _DefaultPatientData.CanImportFile(dataFileSize, extraFilesTotalSize, includeConversion);
			});
		}

		/// <summary>
		/// An import flagged BedsideAcquisitionRemote always starts in the local store, even while
		/// connected; other imports go to the default store. The trigger in the finally block runs
		/// even if the call throws.
		/// </summary>
		public Guid InitiateExamDataImport(ExamDataImportInfo importInfo)
		{
			return _ErrorHandler(() =>
			{
				try
				{
					if (importInfo.ImportBehavior.HasFlag(ImportBehavior.BedsideAcquisitionRemote))
					{
						return DesktopPatientData.InitiateExamDataImport(importInfo);
					}
					return _DefaultPatientData.InitiateExamDataImport(importInfo);
				}
				finally
				{
					_SendTriggerSync();
				}
			});
		}

		public byte GetReportResultType(Guid reportResultId)
		{
			return _ErrorHandler(() =>
			{
				return _DefaultPatientData.GetReportResultType(reportResultId);
			});
		}

		/// <summary>
		/// The local store is tried first. On failure, the server retries the task when connected;
		/// when offline, the original exception is rethrown with its stack intact.
		/// </summary>
		public void RetryTask(Guid taskId)
		{
			_ErrorHandler(() =>
			{
				try
				{
					DesktopPatientData.RetryTask(taskId);
				}
				catch (Exception ex)
				{
					_logger.Debug("Failed to retry task locally, attempting remotely", ex);
					if (RemotePatientData != null)
					{
						RemotePatientData.RetryTask(taskId);
					} else throw;
				}
			});
		}


		public void ResetWorkflowStates(WorkflowState[] serverWorkflowStates)
		{
			_ErrorHandler(() =>
				{ throw new NotImplementedException(); });
		}

		/// <summary>
		/// Always calls the server.
		/// </summary>
		public ExamAccessesView[] GetExamAccesses()
		{
			return _ErrorHandler(() =>
			{
				return RemotePatientData.GetExamAccesses();
			});
		}

		public void RetrieveArchivedExam(Guid ExamId)
		{
			_ErrorHandler(() =>
				{ throw new NotImplementedException(); });
		}

		public void DeleteRetrievedExamData(Guid ExamId)
		{
			_ErrorHandler(() =>
				{ throw new NotImplementedException(); });
		}

		public bool CanRetrieveArchivedExam(Guid examId)
		{
			return _ErrorHandler(() =>
				{
					// Not supported in Acquire.
					return false;
				});
		}

		public User[] GetAccessingUsers(Guid examId)
		{
			return _ErrorHandler<User[]>(() =>
				{ throw new NotImplementedException(); });
		}

		public byte[] GetAccessingUsers2(Guid examId)
		{
			return _ErrorHandler(() =>
				{
					return _DefaultPatientData.GetAccessingUsers2(examId);
				});

		}

		/// <summary>
		/// An exam owned here is measured locally; otherwise _DefaultPatientData decides, which is
		/// the local store again when offline.
		/// </summary>
		public long GetExamSize(Guid examId)
		{
			return _ErrorHandler(() =>
				{
					if (_IsLocal(DesktopPatientData.GetExam(examId)))
					{
						return DesktopPatientData.GetExamSize(examId);
					}
					return _DefaultPatientData.GetExamSize(examId);
				});
		}

		/// <summary>
		/// Same routing as GetExamSize.
		/// </summary>
		public long GetExportExamSize(Guid examId, bool includeVideo)
		{
			return _ErrorHandler(() =>
			{
				if (_IsLocal(DesktopPatientData.GetExam(examId)))
				{
					return DesktopPatientData.GetExportExamSize(examId, includeVideo);
				}
				return _DefaultPatientData.GetExportExamSize(examId, includeVideo);
			});
		}

		/// <summary>
		/// Not wrapped in _ErrorHandler; exceptions are logged and rethrown inline instead. Exams
		/// that are not owned here are exported by the server.
		/// </summary>
		public string ExportExam(Guid examId, string password, bool includeVideo, bool includeAttachments, bool anonimize, Guid fileformatId, out Guid taskId, out Guid accessCode)
		{
			try
			{
				if (!IsLocal(examId))
				{
					return RemotePatientData.ExportExam(examId, password, includeVideo, includeAttachments, anonimize, fileformatId, out taskId, out accessCode);
				}
				return DesktopPatientData.ExportExam(examId, password, includeVideo, includeAttachments, anonimize, fileformatId, out taskId, out accessCode);
			}
			catch (Exception ex)
			{
				_logger.Error(ex);
				throw;
			}
		}

		/// <summary>
		/// Exports of exams not owned here come from the server, which cannot write to a
		/// caller-given destination, so a non-null dest is rejected there.
		/// </summary>
		public string ExportExam2(Guid examId, string dest, string password, bool includeVideo, bool includeAttachments, bool anonimize, Guid fileformatId, out Guid taskId, out Guid accessCode)
		{
			try
			{
				if (!IsLocal(examId))
				{
					if (dest != null)
						throw new Exception("Not supported, can not export directly to destination from server");
					return RemotePatientData.ExportExam2(examId, dest, password, includeVideo, includeAttachments, anonimize, fileformatId, out taskId, out accessCode);
				}
				return DesktopPatientData.ExportExam2(examId, dest, password, includeVideo, includeAttachments, anonimize, fileformatId, out taskId, out accessCode);
			}
			catch (Exception ex)
			{
				_logger.Error(ex);
				throw;
			}
		}
		public string ExportSelfContainedExam(Guid examId, string password, bool includeVideo, bool includeAttachments, bool anonimize, Guid fileformatId, out Guid taskId, out Guid accessCode)
		{
			try
			{
				if (!IsLocal(examId))
				{
					return RemotePatientData.ExportSelfContainedExam(examId, password, includeVideo, includeAttachments, anonimize, fileformatId, out taskId, out accessCode);
				}
				return DesktopPatientData.ExportSelfContainedExam(examId, password, includeVideo, includeAttachments, anonimize, fileformatId, out taskId, out accessCode);
			}
			catch (Exception ex)
			{
				_logger.Error(ex);
				throw;
			}
		}
		public string ExportExamUnprotected(Guid examId, bool includeVideo, bool includeAttachments, bool anonimize, Guid fileformatId, out Guid taskId, out Guid accessCode)
		{
			if (!IsLocal(examId))
			{
				return RemotePatientData.ExportExamUnprotected(examId, includeVideo, includeAttachments, anonimize, fileformatId, out taskId, out accessCode);
			}
			return DesktopPatientData.ExportExamUnprotected(examId, includeVideo, includeAttachments, anonimize, fileformatId, out taskId, out accessCode);
		}

		/// <summary>
		/// Uses the local store for exams owned here or when offline, otherwise the server.
		/// </summary>
		public ExamPatientView GetExamPatientView(Guid examId)
		{
			return _ErrorHandler(() =>
			{
				return (IsLocal(examId) || RemotePatientData == null) ? DesktopPatientData.GetExamPatientView(examId) : RemotePatientData.GetExamPatientView(examId);
			});
		}

		/// <summary>
		/// Serializes the view returned by GetExamPatientView. A null buffer is returned as null
		/// instead of being compressed.
		/// </summary>
		public byte[] GetExamPatientView2(Guid examId)
		{
			byte[] buffer = Tools.DataContractSerialize(GetExamPatientView(examId));
			if (buffer == null)
				return null;
			return _compression.Compress(buffer);
		}

		/// <summary>
		/// Report field values are written on the server while connected.
		/// </summary>
		public InlineFieldContract[] AddValueToReportFields2(Guid reportResultId, InlineFieldContract[] fields, bool newReport, int lcid)
		{
			return _ErrorHandler(() =>
			{
				return (RemotePatientData == null) ? DesktopPatientData.AddValueToReportFields2(reportResultId, fields, newReport, lcid) : RemotePatientData.AddValueToReportFields2(reportResultId, fields, newReport, lcid);
			});
		}


		public byte[] GetConfigCacheBackup(int majorClientDbVersion, int minorClientDbVersion, int hotfixDbVersion)
		{
			return _ErrorHandler<byte[]>(() =>
				{ throw new NotImplementedException(); });
		}

		/// <summary>
		/// Activation, evaluation time and feature checks are answered by the local store.
		/// </summary>
		public bool IsActivated()
		{
			return _ErrorHandler(() =>
				{
					return DesktopPatientData.IsActivated();
				});
		}

		public TimeSpan GetEvaluationTimeLeft()
		{
			return _ErrorHandler(() =>
				{
					return DesktopPatientData.GetEvaluationTimeLeft();
				});
		}

		/// <summary>
		/// A warning while this workstation's desktop server runs unactivated: the evaluation time
		/// left, or that it has expired; null once activated.
		/// </summary>
		public string CheckNeedForLicenseWarning()
		{
			// Activated systems get null. Otherwise, a remaining time of zero or less gives the
			// expired text.
			if (IsActivated())
				return null;
			TimeSpan left = GetEvaluationTimeLeft();
			// TimeSpan.Days truncates, so 3 days and 20 hours left reads as 3.
			return left <= TimeSpan.Zero ? ralvaTra.Localization.Strings.EvaluationPeriodExpiredString
				: ralvaTra.Localization.Strings.EvaluationPeriodTimeLeftString + ": " + left.Days;
		}

		public bool IsAllowed(string feature)
		{
			return _ErrorHandler(() =>
				{
					return DesktopPatientData.IsAllowed(feature);
				});
		}

		public LicenseUsageView[] GetLicenseUsage(DateTime dateFrom)
		{
			return _ErrorHandler<LicenseUsageView[]>(() =>
				{ throw new NotImplementedException(); });
		}

		/// <summary>
		/// The license and usage queries need the server; offline they return an empty array or 0,
		/// without asking the local store.
		/// </summary>
		public LicenseUsageView2[] GetLicenseUsage2(DateTime dateFrom, DateTime dateTo)
		{
			return _ErrorHandler(() =>
				{
					return (RemotePatientData != null) ? RemotePatientData.GetLicenseUsage2(dateFrom, dateTo) : new LicenseUsageView2[0];
				});
		}

		public LicenseUsageView[] GetArchiveUsage(DateTime dateFrom)
		{
			return _ErrorHandler<LicenseUsageView[]>(() =>
				{ throw new NotImplementedException(); });
		}

		public LicenseUsageView2[] GetArchiveUsage2(DateTime dateFrom, DateTime dateTo)
		{
			return _ErrorHandler(() =>
				{
					return (RemotePatientData != null) ? RemotePatientData.GetArchiveUsage2(dateFrom, dateTo) : new LicenseUsageView2[0];
				});
		}

		public byte[] FindLicenseUsage(Guid? siteId, DateTime dateFrom, DateTime dateTo, bool getArchive)
		{
			return _ErrorHandler(() =>
				{
					return (RemotePatientData != null) ? RemotePatientData.FindLicenseUsage(siteId, dateFrom, dateTo, getArchive) : new byte[0];
				});
		}

		public int GetCurrentLicenseCapacity()
		{
			return _ErrorHandler(() =>
				{
					return (RemotePatientData != null) ? RemotePatientData.GetCurrentLicenseCapacity() : 0;
				});
		}

		public int GetNextMonthLicenseCapacity()
		{
			return _ErrorHandler(() =>
				{
					return (RemotePatientData != null) ? RemotePatientData.GetNextMonthLicenseCapacity() : 0;
				});
		}

		public int GetCurrentTotalLicenseUsage()
		{
			return _ErrorHandler<int>(() =>
				{ throw new NotImplementedException(); });
		}

		public TariffItem[] GetTariff()
		{
			return _ErrorHandler(() =>
				{
					return (RemotePatientData != null) ? RemotePatientData.GetTariff() : new TariffItem[0];
				});
		}

		/// <summary>
		/// Offline returns a new default SystemVariant.
		/// </summary>
		public SystemVariant GetSystemVariant()
		{
			return _ErrorHandler(() =>
				{
					return (RemotePatientData != null) ? RemotePatientData.GetSystemVariant() : new SystemVariant();
				});
		}

		public bool HasEnoughUnits(Guid operationId, System.TimeSpan duration, int channels)
		{
			return _ErrorHandler<bool>(() =>
				{ throw new NotImplementedException(); });
		}

		public int GetOperationCost(Guid operationId, TimeSpan duration, int channelCount)
		{
			return _ErrorHandler(() =>
				{
					return _DefaultPatientData.GetOperationCost(operationId, duration, channelCount);
				});
		}

		/// <summary>
		/// Not wrapped in _ErrorHandler; features come from the server while connected.
		/// </summary>
		public LicensedFeature[] GetAvailableFeatures()
		{
			return _DefaultPatientData.GetAvailableFeatures();
		}

		public UnitsPackage[] GetAvailableUnitsPackages()
		{
			return _ErrorHandler(() =>
				{
					return (RemotePatientData != null) ? RemotePatientData.GetAvailableUnitsPackages() : new UnitsPackage[0];
				});
		}

		public void UpdateLicensedFeatures(string[] newFeatures)
		{
			_ErrorHandler(() =>
				{ throw new NotImplementedException(); });
		}

		public void UpdateMonthlyUnitsPlan(String newPlan, int quantity)
		{
			_ErrorHandler(() =>
				{ throw new NotImplementedException(); });
		}

		public ProductOrder[] GetMyOrders()
		{
			return _DefaultPatientData.GetMyOrders();
		}

		public ProductForOrder[] GetProductsForOrder(int orderNo)
		{
			return _ErrorHandler<ProductForOrder[]>(() =>
				{ throw new NotImplementedException(); });
		}
		public MonitoringExamsInfo GetMonitoringExams()
		{
			return _ErrorHandler<MonitoringExamsInfo>(() =>
			{ throw new NotImplementedException(); });
		}
		public MonitoringLogResult[] GetMonitoringLogs(Guid exam)
		{
			return _ErrorHandler<MonitoringLogResult[]>(() =>
				{ throw new NotImplementedException(); });
		}
		/// <summary>
		/// Server time while connected, local time otherwise.
		/// </summary>
		public DateTime GetServerDateTime()
		{
			return _ErrorHandler(() =>
				{
					return (RemotePatientData == null) ? DesktopPatientData.GetServerDateTime() : RemotePatientData.GetServerDateTime();
				});
		}
		/// <summary>
		/// Monitoring types are read from the local store only.
		/// </summary>
		public MonitoringType[] GetMonitoringTypes()
		{
			return _ErrorHandler(() =>
				{
					return DesktopPatientData.GetMonitoringTypes();
				});
		}

		public FeatureCalculator[] GetMachineLearningFeatureCalculators()
		{
			return _ErrorHandler<FeatureCalculator[]>(() =>
				{ throw new NotImplementedException(); });
		}

		public void AddMachineLearningFeatureCalculator(FeatureCalculator calculator, byte[] assemblyDll, string md5hash)
		{
			_ErrorHandler(() =>
				{ throw new NotImplementedException(); });
		}

		public void UpdateMachineLearningFeatureCalculator(FeatureCalculator calculator)
		{
			_ErrorHandler(() =>
				{ throw new NotImplementedException(); });
		}

		public bool DeleteMachineLearningFeatureCalculator(Guid featureCalculatorId)
		{
			return _ErrorHandler<bool>(() =>
				{ throw new NotImplementedException(); });
		}

		public Problem[] GetMachineLearningProblems()
		{
			return _ErrorHandler<Problem[]>(() =>
				{ throw new NotImplementedException(); });
		}

		public void AddMachineLearningProblem(Problem problem, Classification[] classes)
		{
			_ErrorHandler(() =>
				{ throw new NotImplementedException(); });
		}

		public void UpdateMachineLearningProblem(Problem problem, Classification[] classes)
		{
			_ErrorHandler(() =>
				{ throw new NotImplementedException(); });
		}

		public bool DeleteMachineLearningProblem(Guid problemId)
		{
			return _ErrorHandler<bool>(() =>
				{ throw new NotImplementedException(); });
		}

		public Classification[] GetMachineLearningClassifications(Guid problemId)
		{
			return _ErrorHandler<Classification[]>(() =>
				{ throw new NotImplementedException(); });
		}

		/// <summary>
		/// Models come from the server while connected.
		/// </summary>
		public Model[] GetMachineLearningModels(bool onlyReady)
		{
			return _ErrorHandler(() =>
				{
					return _DefaultPatientData.GetMachineLearningModels(onlyReady);
				});
		}

		public void TrainMachineLearningModel(Model model, byte[] extraData)
		{
			_ErrorHandler(() =>
				{ throw new NotImplementedException(); });
		}

		public Guid EstimateMachineLearningModel(Model model, byte[] extraData)
		{
			return _ErrorHandler<Guid>(() =>
				{ throw new NotImplementedException(); });
		}

		public void DeleteMachineLearningModel(Guid modelId)
		{
			_ErrorHandler(() =>
				{ throw new NotImplementedException(); });
		}

		public byte[] GetMachineLearningModelExtraData(Guid modelId)
		{
			return _ErrorHandler<byte[]>(() =>
				{ throw new NotImplementedException(); });
		}

		public ModelType[] GetMachineLearningModelTypes()
		{
			return _ErrorHandler<ModelType[]>(() =>
				{ throw new NotImplementedException(); });
		}

		public SourceType[] GetMachineLearningSourceTypes()
		{
			return _ErrorHandler<SourceType[]>(() =>
				{ throw new NotImplementedException(); });
		}

		public Estimation GetMachineLearningModelEstimation(Guid modelId)
		{
			return _ErrorHandler<Estimation>(() =>
				{ throw new NotImplementedException(); });
		}

		public string ExportMachineLearningModel(Guid modelId)
		{
			return _ErrorHandler<string>(() =>
				{ throw new NotImplementedException(); });
		}

		public bool ImportMachineLearningModel(string modelXml)
		{
			return _ErrorHandler<bool>(() =>
				{ throw new NotImplementedException(); });
		}

		public void InsertTrainingSample(TrainingSample sample)
		{
			_ErrorHandler(() =>
				{ throw new NotImplementedException(); });
		}

		public void UpdateTrainingSample(TrainingSample sample)
		{
			_ErrorHandler(() =>
				{ throw new NotImplementedException(); });
		}

		public TrainingSample[] FindTrainingSamples(TrainingSample criteria)
		{
			return _ErrorHandler<TrainingSample[]>(() =>
				{ throw new NotImplementedException(); });
		}

		public void DeleteTrainingSample(Guid trainingSampleId)
		{
			_ErrorHandler(() =>
				{ throw new NotImplementedException(); });
		}

		public ClassificationType[] GetClassificationTypes()
		{
			return _ErrorHandler(() => { return _DefaultPatientData.GetClassificationTypes(); });
		}
		#endregion members not to be delegated

		#region support stuff to be removed later

		/// <summary>
		/// Every wrapped member runs through here: the exception is logged and then rethrown with
		/// throw, which keeps the original exception object and stack trace for the caller.
		/// </summary>
		private TValue _ErrorHandler<TValue>(Func<TValue> action)
		{
			try
			{
				return action();
			}
			catch (Exception ex)
			{
				_logger.Error(ex);
				throw;
			}
		}
		/// <summary>
		/// Same behaviour as the generic overload, for members that return nothing.
		/// </summary>
		private void _ErrorHandler(Action action)
		{
			try
			{
				action();
			}
			catch (Exception ex)
			{
				_logger.Error(ex);
				throw;
			}
		}
		#endregion support stuff to be removed later

		#region Synchronization
		/// <summary>
		/// Two-way exchange: ping the server, take the global mutex and the write lock, push local
		/// changes since the stored timestamp, pull server changes, store the server's new
		/// timestamp, and clean up. RemotePatientData must be set; when it is null the ping fails
		/// and becomes the generic ping exception.
		/// </summary>
		internal void Synchronize()
		{
			try
			{
				_logger.Info("Synchronize Ping");
				// Any failure, including a null remote store, is replaced by a plain Exception, so
				// the original cause is not passed on.
				RemotePatientData.Ping();
				_logger.Info("Synchronize Ping Succeeded");
			}
			catch (Exception)
			{
				throw new Exception("Synchronize Ping failed");
			}

			// The default used when no timestamp has been stored yet.
			long lastserverSyncTicks = new DateTime(1900, 1, 1).Ticks;

			bool _lockisheld = false;
			try
			{
				// Created once and then reused for the rest of the process. A Mutex is owned by a
				// thread, and both waiting and releasing happen on this thread within this method.
				if (_globalSyncMutex == null)
				{
					_globalSyncMutex = new Mutex(false, SYNC_MUTEX_NAME);
				}
				_logger.Info("Synchronize: Waiting for global mutex...");
				try
				{
					// WaitOne without a timeout blocks until the other holder releases the mutex.
					_lockisheld = _globalSyncMutex.WaitOne();
				}
				catch (AbandonedMutexException ex)
				{
					// AbandonedMutexException still grants ownership to this thread; the previous
					// owner ended without releasing, so the lock is treated as held.
					_lockisheld = true;
					_logger.Error(ex);
				}
				_logger.Info("Synchronize: Global mutex acquired");

				try
				{
					// Excludes every read-lock holder, such as GetVisit2, the inserts and Logout,
					// for the whole exchange.
					_synchronizationLock.EnterWriteLock();

					// Returning here still runs the finally blocks, which release the write lock
					// and the mutex.
					if (DesktopPatientData == null)
						return;

					string ticks = DesktopPatientData.GetParameterValue(Parameters.LastServerSyncTimeStamp);
					if (!string.IsNullOrEmpty(ticks))
					{
						// long.TryParse sets the value to 0 when the stored text cannot be parsed,
						// replacing the default; the exchange then starts from tick 0.
						long.TryParse(ticks, out lastserverSyncTicks);
					}
					_logger.Info("Last Synchronize Time (UTC): " + new DateTime(lastserverSyncTicks, System.DateTimeKind.Utc).ToString());

					_logger.Info("Synchronizing Databases");

					_logger.Info("GetLocalSynchronizedData");
					// Local changes since the timestamp are sent to the server before server
					// changes are fetched.
					var localsyncdata = DesktopPatientData.GetSynchronizedData(lastserverSyncTicks);
					_logger.Info("GetLocalSynchronizedData - Done");

					//send our local changes since last timestamp
					_logger.Info("SetLocalSynchronizedData");

					RemotePatientData.SetSynchronizedData(localsyncdata);

					_logger.Info("SetLocalSynchronizedData - Done");

					//get remote changes 
					Guid[] localExamIds = DesktopPatientData.GetExamIdsForSync();

					_logger.Info("GetSynchronizedData");

					// The local exam ids are sent along with the timestamp when requesting server
					// changes.
					var remotedata = RemotePatientData.GetSynchronizedData2(lastserverSyncTicks, localExamIds);

					_logger.Info("GetSynchronizedData - Done");

					_logger.Info("SetSynchronizedData");

					// Server changes are applied to the local store before the new timestamp is
					// stored.
					DesktopPatientData.SetSynchronizedData(remotedata);

					_logger.Info("SetSynchronizedData - Done");

					//Update our local dates table 

					BigBen.Init(DateTime.UtcNow.Ticks - remotedata.ServerSyncTicks, remotedata.ServerSyncTicks);
					_logger.Info("Current Synchronize Time (UTC): " + new DateTime(remotedata.ServerSyncTicks, System.DateTimeKind.Utc).ToString());


					
					// Stored as decimal text so the next run can parse it back. Example:
					// ServerSyncTicks 638000000000000000 is stored as "638000000000000000".
					DesktopPatientData.SetParameterValue(Parameters.LastServerSyncTimeStamp, remotedata.ServerSyncTicks.ToString());

					// Records local time (DateTime.Now), not UTC, unlike the stored timestamp.
					LastSuccessfulServerSync = DateTime.Now;

					// Runs only after the timestamp has been stored; its return code is only
					// logged.
					var noefdbsyncretcode = NoEFdbPatman.DeleteFinishedExamsVisitsAndPatients();
					_logger.Info("DeleteFinishedExamsVisitsAndPatients results: " + noefdbsyncretcode);

					_logger.Info("Synchronize complete!");
				}
				catch (Exception e)
				{
					// The reset below is skipped only when the exception's exact type is
					// CommunicationException, TimeoutException or NullReferenceException. Because
					// the check uses GetType equality, derived types such as FaultException or
					// EndpointNotFoundException do cause a reset.
					_logger.Error("Synchronize failed.", e);

					//if synchronization fails - we cant be sure that we have updated the last serversynctimestamp,
					//so the next synchronization starts over from a fixed early timestamp
					if (e.GetType() != typeof(System.ServiceModel.CommunicationException) && e.GetType() != typeof(TimeoutException) && e.GetType() != typeof(NullReferenceException))
					{
						_logger.WarnFormat("System will Resynchronize everything on next login, ServerSyncTicks was {0}", lastserverSyncTicks);
						// Storing this fixed early timestamp makes the next exchange request
						// everything since then, that is, a full resync.
						DateTime resyncdate = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc);
						// Null-conditional, so the reset is skipped when no local store is set.
						DesktopPatientData?.SetParameterValue(Parameters.LastServerSyncTimeStamp, resyncdate.Ticks.ToString());

						//Alert user when accessing modules in the Acquire_UI component that a critical error ocured and that  user must re-login to force a full synchronization to fix the issue.
						if (_clientLogics is ClientLogics)
							(_clientLogics as ClientLogics).ReportServiceFaultToClients(ServiceFaultType.CriticalSyncError);
					}

					// Rethrows after the finally blocks have released the write lock and the
					// mutex.
					throw;
				}
				finally
				{
					// Exits the write lock that was entered at the start of the inner try.
					_synchronizationLock.ExitWriteLock();
				}
			}
			finally
			{
				// The mutex is released only when this call acquired it, because
				// ReleaseMutex throws if the thread does not own the mutex.
				if (_lockisheld && _globalSyncMutex != null)
				{
					_globalSyncMutex.ReleaseMutex();
					_logger.Info("Synchronize: Global mutex released");
				}
			}
		}



		#region not yet supported
		public SynchronizedData GetSynchronizedData(long lastServerSyncTicks)
		{
			return _ErrorHandler<SynchronizedData>(() =>
			{ throw new NotImplementedException(); });
		}

		public void SetSynchronizedData(SynchronizedData syncronizedData)
		{
			_ErrorHandler(() =>
				{ throw new NotImplementedException(); });
		}

		public Guid[] GetExamIdsForSync()
		{
			throw new NotImplementedException();
		}

		public SynchronizedData GetSynchronizedData2(long lastServerSyncTicks, Guid[] examIds)
		{
			return _ErrorHandler<SynchronizedData>(() =>
				{ throw new NotImplementedException(); });

		}
		#endregion not yet supported


		#endregion

		#region support members

		/// <summary>
		/// Guard used before server-only paths: it throws InvalidOperationException when no remote
		/// store is set.
		/// </summary>
		private void _ValidateRemote()
		{
			if (RemotePatientData == null)
				throw new InvalidOperationException(@"Remote host connection is not established or operation is not allowed!");
		}

		/// <summary>
		/// Does nothing while offline. Otherwise it asks the local store to check recording exams
		/// and then raises TriggerSync synchronously, so a handler's exception reaches the caller
		/// after the write has already completed.
		/// </summary>
		protected void _SendTriggerSync()
		{
			if (RemotePatientData == null)
			{
				return;
			}

			//Check if NicOne is recording
			if (DesktopPatientData != null) DesktopPatientData.CheckUpdateRecordingExams();


			// Raised on the caller's thread, which may be inside a read-locked section only when a
			// caller invokes this before releasing the lock.
			TriggerSync?.Invoke(this, EventArgs.Empty);
		}


		#endregion support members

		#region Public Members - should be removed later - but not now ... replace IDesktopPatientData with IDualPatientData later in the acuire abstraction
		public virtual bool LockExam(Guid examId)
		{
			throw new NotImplementedException("implemented in DualPatientData2");
		}
		public virtual void UnlockExam(Guid examId)
		{
			throw new NotImplementedException("implemented in DualPatientData2");
		}
		[Obsolete]
		public virtual void RegisterExam(Guid examId, string path, DateTime recordedDateTime, bool noFENVEZAData, bool? video)
		{
			throw new NotImplementedException("Obsolete");
		}

		public virtual void RegisterExam2(IT.Exam examToRegister)
		{
			throw new NotImplementedException("Implemented in DualPatientData2");
		}
		public bool IsLocalOnly()
		{
			return _ErrorHandler(() => { return _DefaultPatientData.IsLocalOnly(); });
		}
		#endregion Public Members

		#region IDesktopPatientDate Members

		/// <summary>
		/// Fetches the exam from the local store on every call. A missing exam gives false, so
		/// unknown exams are routed to the server.
		/// </summary>
		public bool IsLocal(System.Guid examId)
		{
			// Throws NullReferenceException when no local store is set, for example after Logout.
			var exam = DesktopPatientData.GetExam(examId);

			return _IsLocal(exam);
		}
		/// <summary>
		/// True only when the item exists, carries a ServerId, and that id equals _desktopServerId.
		/// The comparison uses the field, not DesktopServerId, so no lazy repository lookup happens
		/// here.
		/// </summary>
		protected bool _IsLocal(ITwoWaySyncable item)
		{
			if (item == null)
				return false;

			var serveridonexam = item?.ServerId;
			var localserveridonsystem = this._desktopServerId;
			if (!serveridonexam.HasValue)
				return false;

			if (!serveridonexam.HasValue)
				return true;

			return serveridonexam.GetValueOrDefault() == localserveridonsystem;
		}

		/// <summary>
		/// Returns the server's info while connected; GetParameterValue(ServerId), by contrast,
		/// always answers from the local store.
		/// </summary>
		public ServerInfo GetServerInfo()
		{
			return _ErrorHandler(() => { return _DefaultPatientData.GetServerInfo(); });
		}



		public string GetSerialNumber()
		{
			return DesktopPatientData.GetSerialNumber();
		}

		/// <summary>
		/// Not wrapped in _ErrorHandler; goes to the local store only.
		/// </summary>
		public bool SetOrValidateMainServerId(Guid mainServerId)
		{
			return DesktopPatientData.SetOrValidateMainServerId(mainServerId);
		}

		public void PrepareSyncExamDataToRemoteServer(Guid examId)
		{
			_ErrorHandler(() => { _DefaultPatientData.PrepareSyncExamDataToRemoteServer(examId); });
		}

		public PatientDataContainer[] GetPatientData(Guid[] dataTypes)
		{
			return _ErrorHandler(() => { return _DefaultPatientData.GetPatientData(dataTypes); });
		}


		/// <summary>
		/// Offline gives false. Otherwise the exam is fetched through GetExam2, decompressed and
		/// deserialized, and its CanReview flag decides; a null exam gives false.
		/// </summary>
		internal bool CanRemoteReview(Guid examId)
		{
			return _ErrorHandler(() =>
			{
				if (RemotePatientData != null)
				{
					var exam = Tools.DataContractDeserialize<Exam>(_Decompress(RemotePatientData.GetExam2(examId)));
					if (exam != null && exam.CanReview)
						return true;
				}
				return false;
			});
		}

		public int GetTasksCount(Guid? taskTypeId, Guid? examId, int? taskStatus)
		{
			return _ErrorHandler(() => { return _DefaultPatientData.GetTasksCount(taskTypeId, examId, taskStatus); });
		}


		#endregion

		public string GetExamRecordingPath(Guid examId)
		{
			return _ErrorHandler(() =>
				{
					return DesktopPatientData.GetExamRecordingPath(examId);
				});

		}

		/// <summary>
		/// Triggers a check for any recording Nic One exams on a separate thread
		/// and queues "CheckUpdateRecordingExams" for syncing server to client
		/// </summary>
		public void CheckUpdateRecordingExams()
		{
			// Returns immediately: the local check runs on a new thread per call, and errors while
			// starting it are logged.
			try
			{
				// Without a local store there is nothing to check.
				if (DesktopPatientData == null) return;

				//trigger returns void - meaning that the task does not really need to wait for a response
				//so we can just spin up a new thread on which we run until we get the response
				var recordingupdater = new Thread(() => { _CheckUpdateRecordingExams(); });
				recordingupdater.Start();
			}
			catch (Exception ex)
			{
				_logger.Error(ex);
			}
		}
		/// <summary>
		/// Runs on the thread started above. Exceptions are logged here so they do not escape the
		/// thread.
		/// </summary>
		private void _CheckUpdateRecordingExams()
		{
			try
			{
				DesktopPatientData.CheckUpdateRecordingExams();
				// The background sync loop picks this entry up within about a second, but only
				// while a remote store keeps that loop running; otherwise the entry stays queued.
				_triggerSyncQueue.Enqueue("CheckUpdateRecordingExams");

				// The automatic transfer check runs only when the task manager is an
				// AcquireTaskManager.
				if (_clientLogics.TaskManager is AcquireTaskManager)
				{
					(_clientLogics.TaskManager as AcquireTaskManager).CheckAutomaticTransferOfExams();
				}
			}
			catch (Exception ex)
			{
				_logger.Error(ex);
			}
		}

		public void UpdateExamTypeHelpPage(Guid examTypeId, ExamTypeHelpPage page)
		{
			_ErrorHandler(() =>
			{
				_DefaultPatientData.UpdateExamTypeHelpPage(examTypeId, page);
				_SendTriggerSync();
			});
		}

		public void UpdatePatientAndIdAndExam(IT.Patient updatedPatient, Exam updatedExam)
		{
			_ErrorHandler(() =>
			{
				DesktopPatientData.UpdatePatientAndIdAndExam(updatedPatient, updatedExam);
				_SendTriggerSync();
			});
		}

		/// <summary>
		/// The trigger in the finally block runs whether the delete succeeds or throws.
		/// </summary>
		public bool DeleteExamForcible(Guid examId, bool force)
		{
			return _ErrorHandler(() =>
			{
				try
				{
					if (IsLocal(examId))
					{
						return DesktopPatientData.DeleteExamForcible(examId, force);
					}
					else if (RemotePatientData != null)
					{
						return RemotePatientData.DeleteExamForcible(examId, force);
					}
					// Reached only for an exam not owned here while offline.
					throw new Exception("Not connected to remote and exam is remote");
				}
				finally
				{
					_SendTriggerSync();
				}
			});
		}

		/// <summary>
		/// Not wrapped in _ErrorHandler; uses the same ownership routing, and the finally block
		/// raises a trigger.
		/// </summary>
		public DeleteExamResult DeleteExamForcible2(Guid examId, bool force)
		{
			try
			{
				if (IsLocal(examId))
				{
					return DesktopPatientData.DeleteExamForcible2(examId, force);
				}
				else
				{
					_ValidateRemote();
					return RemotePatientData.DeleteExamForcible2(examId, force);
				}
			}
			finally
			{
				_SendTriggerSync();
			}
		}

		public void SendTriggerSync()
		{
			_SendTriggerSync();
		}

		public void InstantArchive(Guid examId)
		{
			_ErrorHandler(() =>
			{
					_DefaultPatientData.InstantArchive(examId);
					_SendTriggerSync();
			});
		}

		public void BulkArchive(System.Guid[] examIds)
		{
			_ErrorHandler(() =>
			{
				_DefaultPatientData.BulkArchive(examIds);
				_SendTriggerSync();
			});
		}


		/// <summary>
		/// Exams not owned here are served by the server; offline they get an empty
		/// ExamFolderProperties instead of an error.
		/// </summary>
		public ExamFolderProperties GetExamFolderInfo(Guid examId)
		{
			return _ErrorHandler(() =>
			{
				if (!IsLocal(examId))
				{
					return (RemotePatientData == null) ? new ExamFolderProperties() : RemotePatientData.GetExamFolderInfo(examId);

				}
				return DesktopPatientData.GetExamFolderInfo(examId);
			});
		}

		public ExamAccess[] GetExamAccesInfo(Guid examId)
		{
			return _ErrorHandler(() =>
			{
				if (IsLocal(examId))
					return DesktopPatientData.GetExamAccesInfo(examId);

				return RemotePatientData.GetExamAccesInfo(examId);
			});
		}

		public ExamAccess[] GetExamAccessInfo2(Guid examId)
		{
			return _ErrorHandler(() =>
			{
				return RemotePatientData.GetExamAccessInfo2(examId);
			});
		}

		public void ReleaseExamAccess(Guid examId, Guid? userId = null)
		{
			_ErrorHandler(() =>
			{
				if (IsLocal(examId))
				{
					DesktopPatientData.ReleaseExamAccess(examId, userId);
				}
				else
				{
					RemotePatientData.ReleaseExamAccess(examId, userId);
				}
			});
		}

		/// <summary>
		/// Reads only the local store and logs the elapsed time in seconds at debug level.
		/// </summary>
		public PatientDataContainer GetCachedPatientData(Guid dataType, string cachedHash)
		{
			return _ErrorHandler(() =>
				{
					string name = PatientDataTypes.DataTypeToString(dataType);
					_logger.Debug("GetCachedPatientData - " + name + " - cachedHash: " + cachedHash);
					Stopwatch sw = Stopwatch.StartNew();

					var serverData = DesktopPatientData.GetCachedPatientData(dataType, cachedHash);

					_logger.Debug("GetCachedPatientData - " + name + " - cachedHash: " + cachedHash + ", time = " + sw.Elapsed.TotalSeconds);

					return serverData;
				});
		}

		/// <summary>
		/// Merges running and recent tasks from both stores. Unlike GetVisibleTasksForCurrentUser2,
		/// a server failure is not swallowed and the whole call fails.
		/// </summary>
		public byte[] GetRunningAndRecentTasks()
		{
			return _ErrorHandler(() =>
				{
					var tasksToReturn = new List<TaskProgressView>();
					// A null local buffer is skipped rather than decompressed.
					byte[] buffer = DesktopPatientData.GetRunningAndRecentTasks();
					if (buffer != null)
					{
						var tasks = _Decompress(buffer).To<TaskProgressView[]>();
						tasksToReturn.AddRange(tasks);
					}

					buffer = new byte[0];
					if (RemotePatientData != null)
					{
						buffer = RemotePatientData.GetRunningAndRecentTasks();
						if (buffer != null)
						{
							buffer = _Decompress(buffer);
							var tasks = buffer.To<TaskProgressView[]>();
							tasksToReturn.AddRange(tasks);
						}
					}
					// Serializes the merged list with the From extension and compresses it.
					buffer = buffer.From(tasksToReturn.ToArray());
					return _compression.Compress(buffer);
				});
		}

		public bool IsPasswordExpired()
		{
			return _ErrorHandler(() =>
			{
				return _DefaultPatientData.IsPasswordExpired();
			});
		}

		/// <summary>
		/// Uses the local store for an exam owned here or when offline, otherwise the server. The
		/// trigger in the finally block runs even after a failure.
		/// </summary>
		public bool UpdateExamProperties(Exam examToSave, string[] v)
		{
			return _ErrorHandler(() =>
				{
					try
					{
						if (_IsLocal(examToSave) || RemotePatientData == null)
						{
							return DesktopPatientData.UpdateExamProperties(examToSave, v);
						}
						else
						{
							_ValidateRemote();
							return RemotePatientData.UpdateExamProperties(examToSave, v);
						}
					}
					finally
					{
						_SendTriggerSync();
					}
				});
		}

		/// <summary>
		/// Unlike DeletePatient, which checks ServerId, this routes by mere presence of a local
		/// copy: any patient found locally is updated locally.
		/// </summary>
		public bool UpdatePatientProperties(IT.Patient patientToSave, string[] v)
		{
			return _ErrorHandler(() =>
				{
					try
					{
						var localpat = DesktopPatientData.GetPatient(patientToSave.PatientId);
						// A patient missing locally goes to _DefaultPatientData: the server when
						// connected, otherwise the local store again.
						if (localpat != null)
						{
							return DesktopPatientData.UpdatePatientProperties(patientToSave, v);
						}
						else
						{
							return _DefaultPatientData.UpdatePatientProperties(patientToSave, v);
						}
					}
					finally
					{
						_SendTriggerSync();
					}
				});
		}

		public Guid[] GetChangedPatientsIds(DateTime changedAfter)
		{
			throw new NotImplementedException("GetChangedPatientsIds is not implemented in Acquire");
		}

		public User GetUserByUserId(Guid userid)
		{
			throw new NotImplementedException("GetUserByUserId is not implemented in Acquire");
		}

		public User GetUserByUsername(string username)
		{
			throw new NotImplementedException("GetUserByUsername is not implemented in Acquire");
		}

		/// <summary>
		/// Exams owned here are audited locally; others go to the server when connected, otherwise
		/// locally.
		/// </summary>
		public void AddAuditTrail(User user, Guid auditAction, Guid examId, string description)
		{
			_ErrorHandler(() =>
				{
					if (IsLocal(examId))
					{
						DesktopPatientData.AddAuditTrail(user, auditAction, examId, description);
					}
					else
					{
						_DefaultPatientData.AddAuditTrail(user, auditAction, examId, description);
					}
				});
		}

		/// <summary>
		/// Task types marked acquire-only always start locally, even for exams owned elsewhere.
		/// Other types follow ownership, and the server path triggers a sync.
		/// </summary>
		public Guid StartNewExamTask2(Guid examId, Guid TaskTypeId, string parameters)
		{
			return _ErrorHandler(() =>
			{
				// Example: an acquire-only task type on a foreign exam is still started in the
				// local store.
				if (Patient.Data.FixedTaskTypes.IsAcquireOnlyTaskType(TaskTypeId) || IsLocal(examId))
				{
					return DesktopPatientData.StartNewExamTask2(examId, TaskTypeId, parameters);
				}
				_ValidateRemote();
				var res = RemotePatientData.StartNewExamTask2(examId, TaskTypeId, parameters);
				_SendTriggerSync();
				return res;
			});
		}

		public Guid StartNewExamTask(Guid examId, Guid TaskTypeId)
		{
			return _ErrorHandler(() =>
				{
					if (Patient.Data.FixedTaskTypes.IsAcquireOnlyTaskType(TaskTypeId) || IsLocal(examId))
					{
						return DesktopPatientData.StartNewExamTask(examId, TaskTypeId);
					}
					else
					{
						_ValidateRemote();
						var res = RemotePatientData.StartNewExamTask(examId, TaskTypeId);
						_SendTriggerSync();
						return res;
					}
				});

		}
		public bool IsAllowed2(string feature, Guid serverId)
		{
			return _ErrorHandler(() =>
				{
					return DesktopPatientData.IsAllowed2(feature, serverId);
				});
		}

		/// <summary>
		/// Not wrapped in _ErrorHandler. Only fixed states that come after Uploaded go to the
		/// server, and only while connected; every other state, and every state when offline, is
		/// set locally.
		/// </summary>
		public void SetWorkflowState(Guid examId, Guid state)
		{
			if (ralvaTra.Patient.Data.FixedWorkflowStates.IsFixed(state) && ralvaTra.Patient.Data.FixedWorkflowStates.IsAfter(state, ralvaTra.Patient.Data.FixedWorkflowStates.Uploaded) && RemotePatientData != null)
			{
				RemotePatientData.SetWorkflowState(examId, state);
			}
			else
			{
				_desktopPatientData.SetWorkflowState(examId, state);
			}
		}

		public bool IsServerIdKnown(Guid serverId)
		{
			return _ErrorHandler(() =>
				{
					return _DefaultPatientData.IsServerIdKnown(serverId);
				});
		}

		public Guid[] GetUserGroupIds(Guid userId)
		{
			return _ErrorHandler(() =>
				{
					return _desktopPatientData.GetUserGroupIds(userId);
				});
		}

		/// <summary>
		/// Inserts into the local store under the read lock, with no sync trigger. The exam may be
		/// null, in which case only the logging is skipped.
		/// </summary>
		public bool InsertExam2(IT.Patient patient, Visit visit, Exam exam)
		{
			bool insertres = false;
			try
			{
				_synchronizationLock.EnterReadLock();

				if (exam != null)
				{
					_logger.Info("Insert Exam2 " + exam.Id + ", ExamId: " + exam.ExamId.ToString());
				}

				insertres = DesktopPatientData.InsertExam2(patient, visit, exam);
			}
			finally
			{
				_synchronizationLock.ExitReadLock();
			}

			return insertres;
		}

		/// <summary>
		/// Inserts locally under the read lock and raises the trigger after releasing it.
		/// </summary>
		public bool InsertVisit(Visit visit)
		{
			bool insertres = false;
			try
			{
				_synchronizationLock.EnterReadLock();

				_logger.Info("Insert Visit " + visit.VisitId.ToString());

				insertres = DesktopPatientData.InsertVisit(visit);
			}
			finally
			{
				_synchronizationLock.ExitReadLock();
			}

			_SendTriggerSync();

			return insertres;
		}

		/// <summary>
		/// Goes to the server when connected, otherwise to the local store. Failures are logged and
		/// swallowed, so neither the outer handler nor the caller sees them.
		/// </summary>
		public void AddAuditTrailAccessPatient(User user, Guid patientId, string description)
		{
			_ErrorHandler(() =>
			{
				try
				{
					if (RemotePatientData != null)
					{
						RemotePatientData.AddAuditTrailAccessPatient(user, patientId, description);
					}
					else
					{
						DesktopPatientData.AddAuditTrailAccessPatient(user, patientId, description);
					}
				}
				catch (Exception e)
				{
					_logger.Error(e);
				}
			});
		}

		public IT.HL7.ConnectionStatus GetHL7ConnectionStatus()
		{
			return _ErrorHandler<IT.HL7.ConnectionStatus>(() =>
			{
				return new IT.HL7.ConnectionStatus(string.Empty, string.Empty);
			});
		}

		#region HL7 setup and exam merge (kept on the server)
		// The HL7 connector and its setup live on the main server; reads and changes go there
		// while one is connected (the local database otherwise), like the other server-side data.
		public IT.HL7.HL7Server[] GetHL7Servers() { return _ErrorHandler(() => _DefaultPatientData.GetHL7Servers()); }
		/// <summary>
		/// None of these HL7 members raises a sync trigger after a change.
		/// </summary>
		public void UpdateHL7Server(IT.HL7.HL7Server server) { _ErrorHandler(() => _DefaultPatientData.UpdateHL7Server(server)); }
		public void DeleteHL7Server(IT.HL7.HL7Server server) { _ErrorHandler(() => _DefaultPatientData.DeleteHL7Server(server)); }
		public IT.HL7.ComponentType[] GetComponentTypes() { return _ErrorHandler(() => _DefaultPatientData.GetComponentTypes()); }
		public IT.HL7.ActiveComponent[] GetActiveComponents() { return _ErrorHandler(() => _DefaultPatientData.GetActiveComponents()); }
		public void AddActiveComponent(IT.HL7.ActiveComponent activeComponent) { _ErrorHandler(() => _DefaultPatientData.AddActiveComponent(activeComponent)); }
		public IT.HL7.ActiveToSimpleView[] GetActiveToSimpleViews() { return _ErrorHandler(() => _DefaultPatientData.GetActiveToSimpleViews()); }
		public IT.HL7.MessageType[] GetMessageTypes() { return _ErrorHandler(() => _DefaultPatientData.GetMessageTypes()); }
		public IT.HL7.Composite[] GetComposites() { return _ErrorHandler(() => _DefaultPatientData.GetComposites()); }
		public IT.HL7.CompositeToComposite[] GetCompositeToComposites() { return _ErrorHandler(() => _DefaultPatientData.GetCompositeToComposites()); }
		public IT.HL7.MessageToSegment[] GetMessageToSegments() { return _ErrorHandler(() => _DefaultPatientData.GetMessageToSegments()); }
		public IT.HL7.SegmentType[] GetSegmentTypes() { return _ErrorHandler(() => _DefaultPatientData.GetSegmentTypes()); }
		public IT.HL7.SimpleField[] GetSimpleFields() { return _ErrorHandler(() => _DefaultPatientData.GetSimpleFields()); }
		public string GetMessage(int messageTypeId, int messageIndex, bool incoming) { return _ErrorHandler(() => _DefaultPatientData.GetMessage(messageTypeId, messageIndex, incoming)); }
		public IT.HL7.MessageLog ParseMessage(string message, bool incoming) { return _ErrorHandler(() => _DefaultPatientData.ParseMessage(message, incoming)); }
		public void UpdateSetupComponent(IT.HL7.SetupComponent setupComponent, int messageTypeId, Guid activeComponentId) { _ErrorHandler(() => _DefaultPatientData.UpdateSetupComponent(setupComponent, messageTypeId, activeComponentId)); }
		public IT.HL7.LogToSimpleView[] MatchedReportFields(IT.HL7.MessageLog messageLog) { return _ErrorHandler(() => _DefaultPatientData.MatchedReportFields(messageLog)); }
		public IT.HL7.SubComponentLog[] UnSupportedValues(IT.HL7.MessageLog messageLog) { return _ErrorHandler(() => _DefaultPatientData.UnSupportedValues(messageLog)); }

		/// <summary>
		/// Exams of this station are merged in the local database; others on the server, after which
		/// a sync is triggered.
		/// </summary>
		public void MergeExams(string examName, Guid[] examIds)
		{
			// Example: for ids [A, B] the merge is local only if both exams are owned here. An
			// empty array passes All and is merged locally, while a null array goes to the server
			// path.
			_ErrorHandler(() =>
			{
				if (examIds != null && examIds.All(IsLocal))
				{
					DesktopPatientData.MergeExams(examName, examIds);
					return;
				}
				_ValidateRemote();
				RemotePatientData.MergeExams(examName, examIds);
				_SendTriggerSync();
			});
		}
		#endregion

		/// <summary>
		/// Uses the local store when offline or when the exam is owned here, otherwise the server.
		/// </summary>
		public byte[] GetFileInfo(Guid examId, Guid infoType)
		{
			return _ErrorHandler(() =>
			{
				if (RemotePatientData == null || IsLocal(examId))
					return DesktopPatientData.GetFileInfo(examId, infoType);
				return RemotePatientData.GetFileInfo(examId, infoType);
			});
		}

		public bool CanDeleteExamVideo(Guid examId, bool isReviewApp)
		{
			return _ErrorHandler(() =>
			{
				if (RemotePatientData == null || IsLocal(examId))
					return DesktopPatientData.CanDeleteExamVideo(examId, isReviewApp);
				return RemotePatientData.CanDeleteExamVideo(examId, isReviewApp);
			});
		}

		public void SetNicOneRecordingPreventingLogout(bool preventingLogout)
		{
		}

		public bool IsNicOneRecordingPreventingLogout()
		{
			return DesktopPatientData.IsNicOneRecordingPreventingLogout();
		}

		public bool IsAnyExamVerifiedForAcquire(Guid acquireServerId)
		{
			return _ErrorHandler(() =>
			{
				// this function is only relevant for archives, not acquire machines
				if (RemotePatientData != null)
					return RemotePatientData.IsAnyExamVerifiedForAcquire(acquireServerId);

				return false;
			});
		}

		/// <summary>
		/// ConcurrentExams is set to 1 before storing. Connected: the server stores the entry, with
		/// no trigger. Offline: the local store stores it, and the following _SendTriggerSync
		/// returns at once because no server is set.
		/// </summary>
		public void AddToMonitoringLog(MonitoringLog monitoringLog)
		{
			_ErrorHandler(() =>
			{
				monitoringLog.ConcurrentExams = 1;
				if (RemotePatientData != null)
				{
					RemotePatientData.AddToMonitoringLog(monitoringLog);
					return;
				}
				DesktopPatientData.AddToMonitoringLog(monitoringLog);
				_SendTriggerSync();
			});
		}

		public bool IsGroupNameExistInDomain(string domainName, string userName, string password, string groupName)
		{
			return _ErrorHandler<bool>(() => { throw new NotImplementedException(); });
		}

		/// <summary>
		/// Not wrapped in _ErrorHandler. Standalone returns an empty array; otherwise sites are
		/// read from the local store.
		/// </summary>
		public Site[] GetSites()
		{
			if (IsStandalone)
				return new Site[0];

			return DesktopPatientData.GetSites();
		}

		public void UpdateSite(Site site)
		{
			throw new System.NotImplementedException();
		}

		public LdapSyncItemResult[] SynchronizeLdapUsers(Guid siteId, string userName, string password)
		{
			return _ErrorHandler<LdapSyncItemResult[]>(() =>
			{
				throw new NotImplementedException();
			});
		}

		public void StartLoretaAnalysis(Guid examId)
		{
			throw new System.NotImplementedException();
		}

		/// <summary>
		/// Offline returns an empty array instead of asking the local store.
		/// </summary>
		public PerspectiveSyncInfo[] GetChangedPerspectives(Guid bedId)
		{
			return _ErrorHandler<PerspectiveSyncInfo[]>(() =>
			{
				if (RemotePatientData == null) return new PerspectiveSyncInfo[0];
				return RemotePatientData.GetChangedPerspectives(bedId);
			});
		}

		/// <summary>
		/// Returns the acquire flags for the specified exam, or none if there is no local connection.
		/// </summary>
		public ExamAcquireFlags GetExamAcquireFlags(Guid examId)
		{
			return _ErrorHandler(() =>
			{
				return (DesktopPatientData != null) ? DesktopPatientData.GetExamAcquireFlags(examId) : ExamAcquireFlags.None;
			});
		}

		/// <summary>
		/// Writes the flags to the local store only, with no sync trigger.
		/// </summary>
		public void SetExamAcquireFlags(Guid examId, ExamAcquireFlags flags)
		{
			_ErrorHandler(() =>
			{
				DesktopPatientData.SetExamAcquireFlags(examId, flags);
			});
		}
	}
}
