/*
 * Drives one pluggable amplifier from a dedicated worker thread, turning configuration changes
 * into amplifier calls and amplifier output into packets for post processors. Info changes arrive
 * through _OnNewInfo, and connection packets through _Process; both are queued, and the worker
 * handles one queued item before each poll of the amplifier. _GetDataInAmplifierQueue filters each
 * amplifier packet by type and by mode, reacting to status, setup and command packets on the way.
 * The worker then forwards what is left according to the current recording command. The timer
 * callback, the Split methods and Stop run on other threads and share _amplifier and
 * _currentRecordingCommand with the worker. Stop, or Dispose, ends the thread, stops the amplifier
 * and disposes the timer.
 */
using System;
using System.Threading;
using ralvaTra.Signum.Server.Processors;
using ralvaTra.Signum.Data.Packets;
using System.Collections.Generic;
using ralvaTra.Signum.Data;
using System.Collections.Concurrent;
using Toolbox.Utils;
using ralvaTra.Patient.Extensions;
using System.Configuration;

namespace ralvaTra.Signum.RecorderServer.Logics
{
	/// <summary>
	/// The worker thread starts in the constructor, so an instance polls as soon as it exists; it
	/// only sleeps until an amplifier is assigned.
	/// </summary>
	public class AmplifierProcessor : AInfoPacketProcessor
	{
		#region Field

		private static readonly log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(AmplifierProcessor));

		/// <summary>
		/// Current amplifier; null until the Amplifier setter or an AmplifierSetup info assigns
		/// one, and set back to null by Stop.
		/// </summary>
		protected IAmplifier _amplifier;

		Thread _ampProcessorThread;
		/// <summary>
		/// Volatile so that the worker loop sees the false written by _StopThread on another
		/// thread.
		/// </summary>
		private volatile bool _runThread;

		/// <summary>
		/// Last accepted generation config; used to ignore repeats and replayed to every newly
		/// assigned amplifier.
		/// </summary>
		GeneratorConfiguration _generationConfig;
		/// <summary>
		/// Filled from any thread but drained only by the worker, so info changes are applied in
		/// arrival order on one thread.
		/// </summary>
		readonly ConcurrentQueue<IInfoBase> _infoChangeQueue = new ConcurrentQueue<IInfoBase>();
		/// <summary>
		/// Starts with no mode selected, so the worker's final filter forwards only issue and
		/// status packets until a command selects a mode.
		/// </summary>
		RecordingCommand _currentRecordingCommand = new RecordingCommand(RecordingModes.NoRecord, AmplifierModes.NoModeSelected);
		/// <summary>
		/// Guards _vitalSignsAmplifierSetup, which the worker reads while polling and
		/// _OnAmplifierSetup writes.
		/// </summary>
		object _lockVitalSignsData = new object();
        /// <summary>
        /// In milliseconds, because it is passed straight to Timer.Change.
        /// </summary>
        private readonly int _impedanceModeTimeout;
        private readonly System.Threading.Timer _impedanceModeTimer;
		private RecordingCommandInfo _preImpedanceModeCommand;  //_impedanceModeTimer ensures that we reset the recorder back to itş original state after impedance mode is complete.

		/// <summary>
		/// Full setup including vital-signs channels, or null when there are none; while non-null,
		/// setups reported by the amplifier are discarded.
		/// </summary>
		AmplifierSetup _vitalSignsAmplifierSetup;
		/// <summary>
		/// Replayed to each new amplifier in _SetAmplifier; Stop clears it.
		/// </summary>
		PowerLossRecoveryInfo _powerlossRecoveryInfo;

		/// <summary>
		/// Sent to each amplifier on assignment when it is not null.
		/// </summary>
		string _amplifierSpecialSettings;


		#endregion Field

		#region Properties

		/// <summary>
		/// Write-only; assigning stops any previous amplifier and replays the stored settings.
		/// </summary>
		public IAmplifier Amplifier
		{
			set
			{
				_SetAmplifier(value);
			}
		}

		public bool IsAmplifier
		{
			get
			{
				return _amplifier != null;
			}
		}

		/// <summary>
		/// Guid.Empty stands for "no amplifier or no setup yet".
		/// </summary>
		public Guid CurrentAmplifierId
		{
			get
			{
				if (_amplifier == null || _amplifier.AmplifierSetup == null)
					return Guid.Empty;

				return _amplifier.AmplifierSetup.AmplifierId;
			}
		}

		/// <summary>
		/// Returns a default-constructed status rather than null when no amplifier is set.
		/// </summary>
		public AmplifierStatus CurrentAmplifierStatus
		{
			get
			{
				AmplifierStatus currentStatus = new AmplifierStatus();
				if (_amplifier != null)
					currentStatus = _amplifier.AmplifierStatus;

				return currentStatus;
			}
		}

		public AmplifierConnection CurrentAmplifierConnection
		{
			get
			{
				if (_amplifier == null)
					return null;

				return _amplifier.GetLastConnection;
			}
		}

		private RecordingCommand _CurrentRecordingCommand
		{
			get { return _currentRecordingCommand; }
		}

		#endregion Properties

		#region Construct/Destruction

		/// <summary>
		/// The timer is created without a due time, so it stays idle until _OnRecorderCommand arms
		/// it.
		/// </summary>
		public AmplifierProcessor(string amplifierSpecialSettings)
			: base(true)
		{
			_amplifierSpecialSettings = amplifierSpecialSettings;
			_preProcessDefault = "";


			_runThread = true;
			_ampProcessorThread = new System.Threading.Thread(_WorkThreadFunction);
			_ampProcessorThread.Start();

			_impedanceModeTimer = new System.Threading.Timer(_OnImpedanceModeTimeout);
			// A missing or non-numeric ImpedanceModeTimeout setting falls back to the built-in
			// default.
			if (!Int32.TryParse(ConfigurationManager.AppSettings["ImpedanceModeTimeout"], out _impedanceModeTimeout)) _impedanceModeTimeout = 900000;      // 15 Minutes now
		}

		/// <summary>
		/// Runs on a thread-pool thread. _amplifier is copied to a local first, so a concurrent
		/// Stop that clears the field cannot cause a null dereference between the check and the
		/// call. The saved command is restored only if recording is still on and the amplifier
		/// still reports impedance mode.
		/// </summary>
		private void _OnImpedanceModeTimeout(object state)
		{
			IAmplifier amplifier = _amplifier;
			if (_currentRecordingCommand.Record && amplifier != null && amplifier.AmplifierStatus.Mode == AmplifierModes.Impedance)
			{
				_infoManager.SetInfo(_preImpedanceModeCommand);
			}
		}

		#endregion Construct/Destruction

		#region Public

		/// <summary>
		/// Connection packets are first persisted, then queued, so the worker applies them later
		/// through _OnAmpliferConnectionInfo. Every packet, handled or not, is still passed on to
		/// base._Process.
		/// </summary>
		protected override bool _Process(IPacket packetIn, out IPacket[] packetsOut)
		{
			if (packetIn.PacketType == PacketTypes.AmplifierConnectionPacket)
			{
				AmplifierConnectionPacket connectionPacket = packetIn as AmplifierConnectionPacket;

				if (_amplifier == null)
				{
					_logger.Error("_amplifier has not been set");
					return base._Process(packetIn, out packetsOut);
				}

				try
				{
					_logger.Info("Processing AmplifierConnectionPacket: " + connectionPacket.ToString());

					connectionPacket.Connection.Save();

					if (AmplifierConstants.IsStratusAmplifier(connectionPacket.Connection.AmplifierId))
					{
						// SPECIAL HANDLING for stratus CM1 amplifiers
						List<Guid> cm1Ids = AmplifierConstants.GetStratusCM1amplifiers();
						// The connecting id is removed from the list so it is not saved twice.
						// Example: with CM1 ids A, B and C and a connection for B, clones are
						// saved under A and C, so a later Load for any of the three finds a
						// connection.
						cm1Ids.Remove(connectionPacket.Connection.AmplifierId);

						foreach (Guid id in cm1Ids)
						{
							AmplifierConnection stratusCM1Connection = Tools.Clone(connectionPacket.Connection);
							stratusCM1Connection.AmplifierId = id;
							stratusCM1Connection.Save();
						}
					}

					// Queued instead of applied here, so that SetConnection runs on the worker.
					_infoChangeQueue.Enqueue(connectionPacket.Connection);
				}
				catch (Exception ex)
				{
					// Failures are logged and swallowed; the packet still reaches the base
					// processor.
					_logger.Error(ex);
				}
			}
			return base._Process(packetIn, out packetsOut);
		}

		internal void SetPacket(IPacket packet)
		{
		}

		protected override log4net.ILog _GetLogger()
		{
			return _logger;
		}

		public override void Reset()
		{
		}

		protected override void Dispose(bool disposing)
		{
			// Repeated Dispose calls return early, and Stop runs only when disposing managed
			// resources.
			if (this.Disposed)
				return;

			if (disposing)
			{
				Stop();
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// The worker is stopped first so it no longer uses _amplifier while StopAll runs and the
		/// field is cleared. The thread is not restarted afterwards, so the instance cannot resume
		/// polling. Dispose calls this with continueAmbulatoryRecording left at true.
		/// </summary>
		public void Stop(bool continueAmbulatoryRecording = true)
		{
			_logger.Debug("AmplifierProcessor Stop Called");
			// Cleared so that a later amplifier is not sent stale recovery info.
			_powerlossRecoveryInfo = null;

			_StopThread();

			if (_amplifier != null)
			{
				try
				{
					_amplifier.StopAll(continueAmbulatoryRecording);
				}
				catch (Exception ex)
				{
					_logger.Error(ex);
				}

				_amplifier = null;
			}

			_ampProcessorThread = null;

			if (_impedanceModeTimer != null)
				_impedanceModeTimer.Dispose();
		}

		protected override void _OnNewInfo(IInfoBase info)
		{
			// Only queued here; _SetInfo applies it later on the worker.
			_infoChangeQueue.Enqueue(info);
		}

		/// <summary>
		/// Runs only on the worker. Known info types go to their handlers, and anything else goes
		/// straight to the amplifier or is dropped when none is set. Other failures are pushed as
		/// an IssuePacket and rethrown, and the worker loop then logs and reports them again.
		/// </summary>
		void _SetInfo(IInfoBase info)
		{
			try
			{
				if (info.InfoType == InfoTypes.AmplifierSetup)
					_OnAmplifierSetup(info as AmplifierSetup);
				else if (info.InfoType == InfoTypes.RecorderCommandInfo)
					_OnRecorderCommand(info as RecordingCommandInfo);
				else if (info.InfoType == InfoTypes.GenerationConfigurationInfo)
					_OnGenerationConfig(info as GeneratorConfiguration);
				else if (info.InfoType == InfoTypes.PowerLossRecoveryInfo)
					_OnPowerLossRecoveryInfo(info as PowerLossRecoveryInfo);
				else if (info.InfoType == InfoTypes.AmplifierConnectionInfo)
					_OnAmpliferConnectionInfo(info as AmplifierConnection);
				else if (info.InfoType == InfoTypes.RequestInfoFromRecorder)
					_OnRequestInfoFromRecorder(info);
				else if (_amplifier != null)
					_amplifier.SetInfo(info);
			}
			catch (ThreadAbortException ex)
			{
				// Catching ThreadAbortException does not end the abort; the runtime rethrows it at
				// the end of the catch block.
				_logger.Error("Thread is being aborted", ex);
			}
			catch (Exception ex)
			{
				_PushToPostProcessors(new IssuePacket(new IssuePacketHeader(ex)));
				throw;
			}
		}

		private void _OnRequestInfoFromRecorder(IInfoBase info)
		{
			// Only requests for connection info are answered, and only when a last connection
			// exists; other requested types are ignored.
			if ((info as RequestInfoFromRecorder).InfoTypeRequested == InfoTypes.AmplifierConnectionInfo &&
				 _amplifier != null && _amplifier.GetLastConnection != null)
			{
				AmplifierConnectionPacket connectionPacket = new AmplifierConnectionPacket(_amplifier.GetLastConnection);
				_PushToPostProcessors(connectionPacket);
			}
		}

		private void _OnAmpliferConnectionInfo(AmplifierConnection connection)
		{
			if (_amplifier == null)
			{
				_logger.Error("No amplifier set!");
				return;
			}
			// When the amplifier has no setup yet, a connection for any id is accepted.
			if (_amplifier.AmplifierSetup != null && _amplifier.AmplifierSetup.AmplifierId != connection.AmplifierId)
			{
				_logger.Error("The connection doesn't match the current amplifier");
				return;
			}


			_amplifier.SetConnection(connection);
		}

		private void _OnPowerLossRecoveryInfo(PowerLossRecoveryInfo powerLossRecoveryInfo)
		{
			_powerlossRecoveryInfo = powerLossRecoveryInfo;

			if (_amplifier != null)
				_amplifier.SetInfo(powerLossRecoveryInfo);
		}

		void _OnGenerationConfig(GeneratorConfiguration config)
		{
			// A repeated config is a no-op; config must be non-null because Equals is called on
			// it.
			if (config.Equals(_generationConfig))
				return;

			_generationConfig = config;

			if (_amplifier != null)
				_amplifier.SetInfo(_generationConfig);
		}

		/// <summary>
		/// Applies a channel setup. While recording to the amplifier's storage, a changed setup is
		/// refused for every amplifier except Stratus and TELLERA. The one case allowed is first
		/// switching the amplifier to online recording.
		/// </summary>
		void _OnAmplifierSetup(AmplifierSetup setup)
		{
			try
			{
				_logger.Info(" ===== BEGIN: Applying Amplifier Setup");
				_logger.Info(" ===== Setup: " + setup.ToString());
				bool isStratusAmplifier = ralvaTra.Signum.Data.AmplifierConstants.IsStratusAmplifier(setup.AmplifierId);
				bool isTELLERAAmplifier = ralvaTra.Signum.Data.AmplifierConstants.IsTELLERAAmplifier(setup.AmplifierId);
				bool dontSetupNewMontage = isStratusAmplifier || isTELLERAAmplifier;    // Stratus and TELLERA can't be re-setup while running

				// The storage guard applies only while the current amplifier reports IsRecording;
				// otherwise the setup is applied normally further down.
				if(_amplifier != null && _amplifier.AmplifierStatus.IsRecording && !dontSetupNewMontage)
				{
					if (_CurrentRecordingCommand != default(RecordingCommand) && !_CurrentRecordingCommand.RecordToAmplifier)
					{
						_logger.Info("Setting Record to amplifier");
						// The new setup itself is not applied on this path; the amplifier keeps
						// its current channels and mode.
						_amplifier.SetRecordingCommand(new RecordingCommand(RecordingModes.Online, _amplifier.AmplifierStatus.Mode));
						return;
					}
					else if (_amplifier.AmplifierSetup != null)
					{
						_logger.Info("Checking amplifier setup");
						// Differences that are recording-equivalent are accepted as a no-op; any
						// other difference reaches the exception, which _SetInfo reports as an
						// issue.
						if (ChannelDescriptions.RecordingEquivalent(_amplifier.AmplifierSetup.OnChannels, setup.OnChannels))
						{
							_logger.Info("Setup is already correct, DO Nothing");
							return;
						}
					}
					throw new NotSupportedException("Changing amplifier setup when recording to the amplifier's internal storage is not supported");
				}


				// An identical setup returns before any reconnect or reconfiguration.
				if (_AmplifierSetupEqualsCurrent(setup))
					return;

				// Only the id is compared here, so the same amplifier with changed channels is
				// reconfigured in place rather than recreated.
				if (!_AmplifierSameAsCurrent(setup.AmplifierId))
				{
					//We are changing the amplifier.. Make a new one!
					_CreateAmplifier(setup);
				}

				if (!_amplifier.IsConnected) //If amplifier is already connected we don't reconnect
				{
					// When no stored connection exists, an empty connection packet is pushed so
					// that post processors learn there is none.
					var connection = AmplifierConnection.Load(setup.AmplifierId);
					if (connection != null)
					{
						_amplifier.SetConnection(connection);
						AmplifierConnectionPacket connectionPacket = new AmplifierConnectionPacket(connection);
						_PushToPostProcessors(connectionPacket);
					}
					else
					{
						_amplifier.SetConnection(null);  //This will cause the amplifier to throw "ampifier not found exception";
						AmplifierConnectionPacket connectionPacket = new AmplifierConnectionPacket();
						_PushToPostProcessors(connectionPacket);
					}
				}

				_logger.Info("Starting Configuring Amplifier");

				// Have VS channel config?
				if (setup.HasVitalSignsOnChannels)
				{
					// Make sure amplifier doesn't try to calculate VS
					lock (_lockVitalSignsData)
					{
						// A private clone, so later changes to the caller's object cannot affect
						// it.
						_vitalSignsAmplifierSetup = setup.Clone() as AmplifierSetup;
					}

					// Remove all analog input since we'll do that, and setup the amplifier
					AmplifierSetup amplifierSetup = setup.Clone() as AmplifierSetup;
					// The amplifier gets a stripped clone, leaving the original setup unchanged.
					amplifierSetup.RemoveAllVitalSignsOnChannels();
					_amplifier.SetupAmplifier(amplifierSetup);
				}
				else
				{
					lock (_lockVitalSignsData)
					{
						_vitalSignsAmplifierSetup = null;
					}
					_amplifier.SetupAmplifier(setup);
				}

				// Reapplied after every reconfiguration so that a new or reconfigured amplifier
				// resumes the current command.
				_amplifier.SetRecordingCommand(_currentRecordingCommand);

			}
			finally
			{
				_logger.Info(" ===== END: Applying Amplifier Setup");
			}
		}

		private bool _AmplifierSameAsCurrent(Guid amplifierId)
		{
			return _amplifier != null && _amplifier.AmplifierSetup != null &&
				   _amplifier.AmplifierSetup.AmplifierId == amplifierId;
		}

		private bool _AmplifierSetupEqualsCurrent(AmplifierSetup setup)
		{
			return _amplifier != null && _amplifier.AmplifierSetup != null && _amplifier.AmplifierSetup.Equals(setup);
		}

		/// <summary>
		/// Called from the worker, either from the queue or when the amplifier requests a change
		/// via _GetDataInAmplifierQueue. Any change disarms the impedance timer, which is rearmed
		/// only when impedance is entered while recording. Example: while recording Online in
		/// Ambulatory, a switch to Impedance saves (Online, Ambulatory) and fires the timer once
		/// after _impedanceModeTimeout ms.
		/// </summary>
		void _OnRecorderCommand(RecordingCommandInfo command)
		{
			_logger.Debug("_OnRecorderCommand - " + command);
			if (_currentRecordingCommand.Equals(command.RecordingCommand))
				return;

			_impedanceModeTimer.Change(Timeout.Infinite, Timeout.Infinite);      // Stop timer
			if (_currentRecordingCommand.Record)
			{
				if (command.RecordingCommand.AmplifierMode == AmplifierModes.Impedance)
				{
					_preImpedanceModeCommand = new RecordingCommandInfo(_currentRecordingCommand.RecordingMode, AmplifierModes.Ambulatory);
					_impedanceModeTimer.Change(_impedanceModeTimeout, Timeout.Infinite);
				}
			}

			// A marker is sent only when the Record flag flips; changes of mode alone produce
			// none.
			if (_currentRecordingCommand.Record != command.RecordingCommand.Record)
			{
				//Send Start/Stop Recording Event
				//Create the event and forward it to post processors
				EventMarker eventMarker = new EventMarker(TimeTools.Now, TimeSpan.Zero, command.RecordingCommand.Record ? EventTypes.RecordingStart : EventTypes.RecordingStop, "", "System", true);

				_PushToPostProcessors(new InfoPacket(eventMarker));
			}

			// Stored even without an amplifier; _OnAmplifierSetup applies it once one is
			// configured.
			_currentRecordingCommand = command.RecordingCommand;
			if (_amplifier != null)
			{
				_amplifier.SetRecordingCommand(command.RecordingCommand);
				_amplifier.SetInfo(command);
			}
		}

		/// <summary>
		/// Runs on the caller's thread. It pauses the amplifier with NoRecord but leaves
		/// _currentRecordingCommand unchanged, so SplitFinished can resume with the same mode.
		/// </summary>
		public void SplitRecordingStart()
		{
			//Send Start/Stop Recording Event
			//Create the event and forward it to post processors
			EventMarker eventMarker = new EventMarker(TimeTools.Now, TimeSpan.Zero, EventTypes.RecordingStop,
				"", "System", true);

			_PushToPostProcessors(new InfoPacket(eventMarker));

			//Temporary stop recording to this start recording
			if (_amplifier != null)
			{
				// Split
				_amplifier.SetRecordingCommand(new RecordingCommand(RecordingModes.NoRecord,
					_currentRecordingCommand.AmplifierMode));
			}
		}

		/// <summary>
		/// Sends the RecordingStart marker that matches the RecordingStop from SplitRecordingStart,
		/// then restores the stored command on the amplifier.
		/// </summary>
		public void SplitFinished()
		{
			EventMarker eventMarker = new EventMarker(TimeTools.Now, TimeSpan.Zero, EventTypes.RecordingStart, "", "System", true);

			_PushToPostProcessors(new InfoPacket(eventMarker));

			// Turn recording back on
			if (_amplifier != null)
				_amplifier.SetRecordingCommand(new RecordingCommand(_currentRecordingCommand.RecordingMode, _currentRecordingCommand.AmplifierMode));
		}

		#endregion Public

		#region Private

		/// <summary>
		/// Both arguments are checked before the old amplifier is stopped. If instantiation by type
		/// name fails afterwards, the old amplifier is already stopped and _amplifier stays null.
		/// </summary>
		private void _CreateAmplifier(AmplifierSetup amplifierSetup)
		{
			if (amplifierSetup.Amplifier == null)
				throw new ArgumentException("the Amplifier property must not be null");

			if (string.IsNullOrEmpty(amplifierSetup.AmplifierNode))
				throw new ArgumentException("The amplifier description must have an AmplifierNode specified");

			_logger.Info("Create amplifier");
			
			if (_amplifier != null)
			{
				// A default status tells post processors the old amplifier is gone.
				_PushToPostProcessors(new AmplifierStatusPacket(new AmplifierStatus()));
				_amplifier.StopAll(false);
				// Cleared so that _SetAmplifier does not call StopAll a second time.
				_amplifier = null;
			}

			object newAmp = AssemblyLoader.GetAssemblyByName(amplifierSetup.AmplifierAssemblyName).CreateInstance(amplifierSetup.AmplifierNode);

			IAmplifier amp = newAmp as IAmplifier;
			if (amp == null)
				throw new ArgumentException("Unable to create an IAmplifier instance from type name " + amplifierSetup.AmplifierNode);

			_SetAmplifier(amp);
		}

		/// <summary>
		/// Replays special settings, power-loss info and generation config, in that order, so a new
		/// amplifier receives state that arrived before it existed. Setup and recording command are
		/// sent afterwards by _OnAmplifierSetup.
		/// </summary>
		private void _SetAmplifier(IAmplifier amplifier)
		{
			if (_amplifier != null)
				_amplifier.StopAll(false);

			_amplifier = amplifier;
			if (_amplifierSpecialSettings != null)
				_amplifier.SetInfo(new AmplifierSpecialSettingsInfo() { SettingsString = _amplifierSpecialSettings });

			if (_powerlossRecoveryInfo != null)
				_amplifier.SetInfo(_powerlossRecoveryInfo);

			if (_generationConfig != null)
				_amplifier.SetInfo(_generationConfig);
		}

		/// <summary>
		/// Queued info has priority: one item is handled per iteration before any poll. The loop
		/// sleeps 50 ms without an amplifier, 10 ms when no packet passes, and 25 ms after
		/// forwarding one.
		/// </summary>
		private void _WorkThreadFunction()
		{
			while (_runThread)
			{
				try
				{
					IInfoBase infoPacket = null;
					if (_infoChangeQueue.TryDequeue(out infoPacket))
						_SetInfo(infoPacket);
					else if (_amplifier == null)
						Thread.Sleep(50);
					else
					{
						IPacket packet = _GetDataInAmplifierQueue();
						if (packet == null)
						{
							Thread.Sleep(10); //Sleep quit in case the amplifier does not give us a packet.
							continue;
						}

						// Setups and Stratus vital-signs data go to post processors; any other
						// info goes to the info manager instead.
						InfoPacket infoPacketOut = packet as InfoPacket;
						if (infoPacketOut != null)
						{
							if (infoPacketOut.Info is AmplifierSetup)
							{
								_PushToPostProcessors(infoPacketOut);
							    continue;
							}
							else if(infoPacketOut.Info is VitalSigns_StratusAmp_ReceiveData)
							{
								_PushToPostProcessors(infoPacketOut);
							    continue;
							}
							else
							{
								_infoManager.SetInfo(infoPacketOut.Info);
							    continue;
							}
						}
					    
					    if (packet.PacketType == PacketTypes.IssuePacket)
					    {
					        IssuePacket issue = packet as IssuePacket;
					        // The issue is not forwarded; the current setup is resent instead.
					        if (issue.Header.StringCode == "ChannelCountMismatch")
					        {
					            //In this case the amplifier encountered a detected that the channel configuration
					            //was wrong and needs to be resent.
					            _amplifier.SetupAmplifier(_amplifier.AmplifierSetup);
					            continue;
					        }
					    }
                        
                        List<IPacket> packetsToPush = new List<IPacket>();
						// Without a selected mode, data packets are discarded here.
						if (_CurrentRecordingCommand.AmplifierMode == AmplifierModes.NoModeSelected)
						{
							if (packet.PacketType == PacketTypes.IssuePacket
								|| packet.PacketType == PacketTypes.AmplifierStatusPacket
								|| packet.PacketType == InfoTypes.EventInfo)
								packetsToPush.Add(packet);
						}
						else if (_CurrentRecordingCommand.AmplifierMode != AmplifierModes.NoModeSelected)
						{
							packetsToPush.Add(packet);
						}

						foreach (IPacket outPacket in packetsToPush)
							_PushToPostProcessors(outPacket);

						Thread.Sleep(25);
					}
				}
				catch (ThreadAbortException ex)
				{
					_logger.Error(ex);
				}
				catch (Exception ex)
				{
					_logger.Error(ex);
					_TryPushIssue(ex);
				}
			}
		}

		/// <summary>
		/// Returns null both when the amplifier has nothing and when a packet is filtered out; the
		/// worker treats both cases as idle.
		/// </summary>
		IPacket _GetDataInAmplifierQueue()
		{
			IPacket packet = _amplifier.GetNextPacket();
			if (packet == null)
				return null;

			if (packet.PacketType == InfoTypes.AmplifierSetup)
			{
				lock (_lockVitalSignsData)
				{
					if (_vitalSignsAmplifierSetup != null)  //The amp has a VS amp setup installed, then we wont take amp signum setup.
						return null;
				}

                Montage currentMontage = _infoManager.GetInfo(InfoTypes.MontageInfo, TimeTools.Now) as Montage;
				// While the input montage is active, each reported setup regenerates it, so the
				// montage follows the amplifier's channels.
				if (currentMontage != null && currentMontage.MontageId == Montage.InputMontageId)
				{
					Montage newMontage = ((packet as InfoPacket).Info as AmplifierSetup).GetInputMontage();
					newMontage.ChangeTime = TimeTools.Now;
					_infoManager.SetInfo(newMontage);
				}
				return packet;
			}

			if (packet.PacketType == PacketTypes.AmplifierStatusPacket)
			{
				// Status packets drive disconnect and calibration marker tracking before they are
				// forwarded.
				_CheckAmplifierStatus();
				_CheckIfNeedToSendCalibrationEvent();
				return packet;
			}

			if (packet.PacketType == PacketTypes.TimingInfoPacket)
				return packet;

			if (packet.PacketType == PacketTypes.IssuePacket)
				return packet;

			InfoPacket infoPacket = packet as InfoPacket;

			if (infoPacket != null)
			{
				//An amplifier can request that the recording command is changed.
				//This will hold the new values (like impedance) untill actual update.
				//It will also keep us updated with how the software is behaving.
				if (infoPacket.PacketType == InfoTypes.RecorderCommandInfo)
				{
					_logger.Info("Dequing Recording Command from AmplifierQue, Amplifier Node is changing recoridng mode!");
					RecordingCommandInfo newSetting = (RecordingCommandInfo)infoPacket.Info;
					// Applied at once on the worker; the packet is still returned, and the worker
					// hands it to the info manager.
					_OnRecorderCommand(newSetting);
				}

				return packet;
			}

			// Data packets pass only when the amplifier's own mode equals the commanded mode:
			// storage types in Ambulatory and impedance packets in Impedance; any other mode drops
			// them. Example: after a command switches to Impedance, data stays blocked until the
			// amplifier itself reports Impedance.
			if (_amplifier.AmplifierStatus.Mode == AmplifierModes.Ambulatory)
			{
				if (packet.PacketType != PacketTypes.StoragePacket && packet.PacketType != PacketTypes.StoragePacketSkipLive && packet.PacketType != PacketTypes.StoragePacketSkipFile)
				{
					_logger.Debug("packet.PacketType != PacketTypes.StoragePacket - Returning empty packet.");
					return null;
				}

				if (_amplifier.AmplifierStatus.Mode != _CurrentRecordingCommand.AmplifierMode)
				{
					_logger.Debug("WARNING: Recording Mode not same as Amplifier Status");
					return null;
				}

				return packet;
			}

			if (_amplifier.AmplifierStatus.Mode == AmplifierModes.Impedance)
			{
				if (packet.PacketType != PacketTypes.ImpedancePacket)
					return null;

				if (_amplifier.AmplifierStatus.Mode != _CurrentRecordingCommand.AmplifierMode)
				{
					_logger.Debug("WARNING: Recording Mode not same as Amplifier Status");
					return null;
				}

				return packet;
			}

			return null;
		}

		/// <summary>
		/// Starts true so that no Disconnected marker is sent before the amplifier has been seen
		/// Connected once.
		/// </summary>
		private bool _hasSentDisconnectedEvent = true;
		/// <summary>
		/// Non-null only while a live calibration marker is open.
		/// </summary>
		private EventMarker _openCalibrationEvent = null;

		/// <summary>
		/// Sends at most one Disconnected marker per connected period. Connected, or any status
		/// other than Connecting or NoAmplifierConnected, rearms the flag. Nothing is tracked while
		/// the command's mode is None.
		/// </summary>
		private void _CheckAmplifierStatus()
		{
			if (_CurrentRecordingCommand.AmplifierMode != AmplifierModes.None)
			{
				AmplifierStatus s = _amplifier.AmplifierStatus;
				if (s.ConnectionStatus == AmplifierConnectionStatuses.Connected)
				{
					_amplifier.CheckAmplifierSetup();
				}
				else if (s.ConnectionStatus == AmplifierConnectionStatuses.Connecting || s.ConnectionStatus == AmplifierConnectionStatuses.NoAmplifierConnected)
				{
					if (_hasSentDisconnectedEvent == false)
					{
						//Post a marker that the ampifier is disconnected
						_hasSentDisconnectedEvent = true;
						EventMarker eventMarker = new EventMarker(TimeTools.Now, TimeSpan.Zero, EventTypes.Disconnected, "", "System", true);
						_PushToPostProcessors(new InfoPacket(eventMarker));
					}
					return;
				}
				//Keep track on when we enter connected status to avoid sending the "Disconnected" signum event
				//if the amplifier is disconnected while patient is out with the machine
				_hasSentDisconnectedEvent = false;
			}
		}

		/// <summary>
		/// Opens a live marker only when the amplifier enters calibration and the command requests
		/// it. The same object is closed, re-pushed with IsLive false and its real duration, once
		/// both have left calibration. Example: closing 150 s after its start gives a Duration of
		/// 150 s. If only the amplifier has left calibration, the marker stays open.
		/// </summary>
		private void _CheckIfNeedToSendCalibrationEvent()
		{
			if(_openCalibrationEvent == null && CurrentAmplifierStatus.IsCalibrationMode)
			{
				if(_CurrentRecordingCommand.CalibrationMode)
				{
					_openCalibrationEvent = new EventMarker(TimeTools.Now, EventMarker.MinimumDuration, EventTypes.Calibration, "", "system", true) { IsLive = true };
					_PushToPostProcessors(new InfoPacket(_openCalibrationEvent));
				}
			}

			if (_openCalibrationEvent != null && !CurrentAmplifierStatus.IsCalibrationMode)
			{
				if(!_CurrentRecordingCommand.CalibrationMode)
				{
					_openCalibrationEvent.IsLive = false;
					_openCalibrationEvent.Duration = TimeTools.Now - _openCalibrationEvent.StartTime;
					_PushToPostProcessors(new InfoPacket(_openCalibrationEvent));
					_openCalibrationEvent = null;
				}
			}
		}

		/// <summary>
		/// Waits up to 3 s for the worker to finish its current iteration, then aborts it; errors
		/// are logged so Stop can continue.
		/// </summary>
		private void _StopThread()
		{
			try
			{
				_runThread = false;
				if (_ampProcessorThread != null && _ampProcessorThread.IsAlive)
				{
					bool ok = _ampProcessorThread.Join(3000);
					if (ok == false)
					{
						_logger.Warn("Gave up waiting for _ampProcessorThread.Join() after 3 seconds");
						_ampProcessorThread.Abort();
					}
				}
			}
			catch (Exception ex)
			{
				_logger.Error(ex);
			}
		}

        #endregion Private;
    }
}
