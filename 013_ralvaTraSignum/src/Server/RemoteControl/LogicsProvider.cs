/*
 * Keeps one RemoteControllerLogics per exam id, plus a cache mapping access codes to exam ids.
 * GetLogicsInstance first resolves the exam id: from the cache, from the ExamAccesses table for
 * clients, or from the access code itself for controllers. It then returns the existing instance
 * or, for a controller, creates and registers a new one. CheckRemoveInstance removes and disposes
 * an instance once it has no clients, and Dispose disposes all that remain.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.ServiceModel;
using ralvaTra.Patient.Data;

namespace ralvaTra.Signum.Server.RemoteControl
{
	public class LogicsProvider : IDisposable
	{
		#region Fields
		private ConcurrentDictionary<Guid, RemoteControllerLogics> _logics;
		private log4net.ILog _logger = log4net.LogManager.GetLogger(typeof (LogicsProvider));
		private ConcurrentDictionary<Guid, Guid> _accessCodes2ExamIds;

		#endregion

		public LogicsProvider()
		{
			_logics = new ConcurrentDictionary<Guid, RemoteControllerLogics>();
			_accessCodes2ExamIds = new ConcurrentDictionary<Guid, Guid>();
		}

		/// <summary>
		/// Each instance is disposed inside its own try, so one failure is logged and the rest are
		/// still disposed. The dictionaries themselves are left unchanged.
		/// </summary>
		public void Dispose()
		{
			try
			{
				foreach (var logic in _logics)
				{
					try
					{
						if (logic.Value != null)
							logic.Value.Dispose();
					}
					catch (Exception e)
					{
						_logger.Error(e);
					}

				}
			}
			catch (Exception e)
			{
				_logger.Error(e);
			}
		}


		/// <summary>
		/// An instance that still has clients is returned as is. One without clients is removed and
		/// disposed but still returned. An unknown exam id gives null.
		/// </summary>
		public RemoteControllerLogics CheckRemoveInstance(Guid examId)
		{
			_logger.Debug("CheckRemoveInstance examid = " + examId.ToString());
			RemoteControllerLogics logics;
			if (_logics.TryGetValue(examId, out logics))
			{
				if (!logics.HasClients)
				{
					_logger.Info("Removing and disposing RemoteControllerLogics instance from concurrentque, examId =  " + examId.ToString() );
					_logics.TryRemove(examId, out logics);
					_logger.Info("Number of running RC instances = " + _logics.Count.ToString());
					logics.Dispose();
				}
				return logics;
			}
			return null;
		}

		/// <summary>
		/// The key is looked up directly among the exam-id keys. An instance is found only when the
		/// value equals an exam id, as it does for controllers.
		/// </summary>
		public RemoteControllerLogics GetRemoteControllerLogics(Guid accessCode)
		{
			RemoteControllerLogics instance;
			_logics.TryGetValue(accessCode, out instance);
			return instance;
		}


		public RemoteControllerLogics GetLogicsInstance(Guid accessCode, bool isClient)
		{
			_logger.Info(string.Format("{0} (Client={1}) is asking for LogicsInstance", accessCode, isClient ? "True" : "False"));

			Guid examId = Guid.Empty;
			// The cached mapping avoids the database lookup on repeated requests.
			if (_accessCodes2ExamIds.ContainsKey(accessCode))
			{
				examId = _accessCodes2ExamIds[accessCode];
				_logger.Info( "Found examId: " + examId.ToString() + " for accessCode: " + accessCode.ToString());
			}
			else
			{
				// Any failure here, including the FaultException thrown for a missing exam, is
				// logged and becomes a null result.
				try
				{
					if (isClient)
					{
						using (var context = new PatientEntities(ralvaTra.Patient.Server.Data.ConnectionStringHelper.ConnectionString))
						{
							var logicEntry = context.ExamAccesses.FirstOrDefault(x => x.ExamAccessId == accessCode);
							if (logicEntry == null || logicEntry.ExamId == Guid.Empty)
							{
								_logger.Info("Recording exam not found!");
								throw new FaultException(FaultCodes.RecordingExamNotFound);
							}

							examId = logicEntry.ExamId;
						}
					}
					else
					{
						// A controller's access code is used as the exam id itself.
						examId = accessCode;
					}
					_logger.Info("Access code found for exam id: " + examId.ToString());
					_accessCodes2ExamIds.TryAdd(accessCode, examId);
				}
				catch (Exception e)
				{
					_logger.Fatal(e);
					return null;
				}
			}

			RemoteControllerLogics logic;
			// The lock makes the check and the add for one exam id a single step among
			// GetLogicsInstance callers.
			lock (_logics)
			{
				// Clients never create an instance. A null entry throws InstanceReleasedException
				// and a missing one throws a FaultException. Both are outside the try above, so
				// they reach the caller.
				if (isClient)
				{
					if (_logics.ContainsKey(examId) && _logics[examId] == null)
					{
						throw new InstanceReleasedException();
					}

					if (!_logics.ContainsKey(examId))
					{
						_logger.Info("No RemoteContoller exists for client, throw ExamRemoteControlNotAvailable");
						throw new FaultException(FaultCodes.ExamRemoteControlNotAvailable);
					}
					else
					{
						_logger.Debug("Found Exam Logics client");
						return _logics[examId];
					}
				}
				// A controller asking again gets the existing instance back.
				if ( (_logics.ContainsKey(examId)) )
				{
					_logger.Info("Remote Controller reconnecting!");
					_logger.Info("Current # of clients connected: " + _logics[examId].ClientCount.ToString());
					_logger.Info("Number of running RC instances = " + _logics.Count.ToString());
					return _logics[examId];
				}
				else
				{
					logic = new RemoteControllerLogics(examId);
					_logger.Debug(string.Format("New Logics contructed for ExamId: {0}", examId));

					bool removePackets;
					// Compatibility is set only when the stored parameter exists and parses as a
					// bool.
					if (_GetRCCompatibleParameter(out removePackets))
					{
						logic.SetCompatible(removePackets);
					}

					_logics.TryAdd(examId, logic);
					_logger.Info("Number of running RC instances = " + _logics.Count.ToString());
				}
			}

			return logic;
		}

		/// <summary>
		/// removePackets starts as true, but the caller uses it only when true is returned.
		/// Database errors are logged and give false.
		/// </summary>
		bool _GetRCCompatibleParameter(out bool removePackets)
		{
			removePackets = true;

			try
			{
				using (var context = new PatientEntities(ralvaTra.Patient.Server.Data.ConnectionStringHelper.ConnectionString))
				{
					var res = ralvaTra.Patient.Data.Parameters.GetParameter(context, Parameters.RCBackwardsCompatible);

					if (res != null)
						if (bool.TryParse(res, out removePackets))
						{
							return true;
						}
				}
			}
			catch (Exception e)
			{
				_logger.Error(e);
			}
			return false;
		}

		public class InstanceReleasedException : Exception
		{
		}
	}
}
