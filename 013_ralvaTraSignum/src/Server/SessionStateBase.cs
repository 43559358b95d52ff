/*
 * Tracks one server session per service access code in a static registry. GetSessionStateBase
 * returns the registered state or creates a new one, which fetches the exam access info from the
 * patient service, and marks it connected. Setting IsConnected to false starts a one-shot cleanup
 * timer per access code; reconnecting before it fires cancels it, and otherwise the timer closes
 * the session. Close disposes the exam and config, removes the state from the registry and
 * disconnects from the patient service. That service's proxy is cached, pinged before reuse and
 * recreated from the provider delegate.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Security;
using System.Threading;
using ralvaTra.Patient.Extensions;
using ralvaTra.Signum.Data;
using log4net;

namespace ralvaTra.Signum.Server
{
  /// <remarks>
  /// One instance per service access code.  Note that this code should change whenever a patient's information has changed.  An access code corresponds to exactly one Signum.Server service.
  /// </remarks>
  public class SessionStateBase
  {
    /// <summary>
    /// At most one pending cleanup timer per access code, shared across all sessions.
    /// </summary>
    private static ConcurrentDictionary<Guid, System.Threading.Timer> _cleanupTimers = new ConcurrentDictionary<Guid, System.Threading.Timer>();

    /// <summary>
    /// A dictionary of signum session states indexed by the service access code that grants access to the session.
    /// </summary>
    protected static ConcurrentDictionary<Guid, SessionStateBase> _sessionStates = new ConcurrentDictionary<Guid, SessionStateBase>();
    public delegate IPatientServiceInfo PatientServiceInfoProvider();

    /// <summary>
    /// Grace period between a disconnect and cleanup; derived classes can override it.
    /// </summary>
    protected virtual TimeSpan _CleanupTimerDueTime
    {
      get { return TimeSpan.FromMinutes(1.0); }
    }

    /// <summary>
    /// Get last disconnected time of this session state.
    /// </summary>
    private DateTime _disconnectedTimestamp = DateTime.MaxValue;
    private PatientServiceInfoProvider _provider;
    private IPatientServiceInfo _info;

    private Guid _accessCode;
    private bool _isConnected;
    private ServiceAccessInfo _accessInfo;
    private static ILog _logger = LogManager.GetLogger(typeof(SessionStateBase));

    /// <summary>
    /// Get the signum session state with the given access code.  Created a new state if one does not exist.
    /// </summary>
    internal static SessionStateBase GetSessionStateBase(Guid accessCode, PatientServiceInfoProvider patientServiceInfoProvider)
    {
      if (accessCode == Guid.Empty)
      {
        throw new ArgumentException("Must specify a non-empty access code");
      }
      SessionStateBase state = null;
      if (_sessionStates.ContainsKey(accessCode))
      {
        // Get existing session state.  
        _sessionStates.TryGetValue(accessCode, out state);
        // A state that has already been closed is dropped from the registry, and the caller gets
        // ReaderConnectionLostException instead of a dead session.
        if (state.HasBeenCleanedUp)
        {
          if (_sessionStates.TryRemove(accessCode, out state))
          {
            _logger.Info("Removing SessionState: " + accessCode.ToString());
          }
          else
          {
            _logger.Info("Failed to remove sessionState: " + accessCode.ToString());
          }
          throw new ReaderConnectionLostException();
        }
        if (!state.IsConnected)
        {
          _logger.Debug("Returning the previous (disconnected) session state");
        }
      }
      else
      {
        state = new SessionStateBase(accessCode, patientServiceInfoProvider);
        if (_sessionStates.TryAdd(accessCode, state))
        {
          _logger.Info("Adding SessionState: " + accessCode.ToString());
        }
      }
      // Reused and new states alike are marked connected, which also cancels any pending cleanup
      // timer for this code.
      state.IsConnected = true;
      return state;
    }

    /// <summary>
    /// Stores the delegate that later supplies the patient service proxy.
    /// </summary>
    protected SessionStateBase(PatientServiceInfoProvider patientServiceInfoProvider)
    {
      if (_provider == null)
      {
        SetPatientServiceInfoProvider(patientServiceInfoProvider);
      }
    }

    protected SessionStateBase(Guid accessCode, PatientServiceInfoProvider patientServiceInfoProvider)
      : this(patientServiceInfoProvider)
    {
      AccessCode = accessCode;

      try
      {
        // This goes through _GetPatientServiceInfo, so the provider must already have been set by
        // the chained constructor.
        AccessInfo = _GetPatientServiceInfo().ServiceRequestExamInfo(accessCode);
      }
      catch (FaultException ex)
      {
        // A fault whose message mentions access, in any letter case, closes this new instance at
        // once, disconnecting it from the patient service, before the fault is rethrown.
        if (ex.Message.ToLower().Contains("access"))
        {
          _isConnected = false;
          _CleanupInstance(this);
        }
        _logger.Error(ex);
        throw;
      }

    }

    public void SetAccessCode(Guid accessCode)
    {
      AccessCode = accessCode;
    }
    #region Properties

    /// <summary>
    /// The access code which gives access to this session.
    /// </summary>
    internal Guid AccessCode { get { return _accessCode; } private set { _accessCode = value; } }

    /// <summary>
    /// Whether or not the service is connected to a client.
    /// </summary>
    public bool IsConnected
    {
      get
      {
        return _isConnected;
      }
      set
      {
        _isConnected = value;
        // On disconnect a timer is added only if none is pending, so repeated disconnects do not
        // postpone cleanup; the -1 ms period makes it fire once after _CleanupTimerDueTime.
        if (!value)
        {
          // First connection is lost 
          _logger.Warn("Connection lost");
          _disconnectedTimestamp = DateTime.Now;
          if (!_cleanupTimers.ContainsKey(AccessCode))
          {
            var timer = new System.Threading.Timer(_CleanupInstance, this, _CleanupTimerDueTime, TimeSpan.FromMilliseconds(-1));
            _cleanupTimers.TryAdd(AccessCode, timer); 
          };
        }
        else
        {
          // MaxValue means not disconnected; disposing the pending timer lets the session survive
          // the reconnect.
          _disconnectedTimestamp = DateTime.MaxValue;
          _DisposeTimer(AccessCode);
        }
      }
    }
    /// <summary>
    /// True until an exam has been attached to the session.
    /// </summary>
    public bool IsNew {
      get { return Exam == null; }
    }

    public bool HasBeenCleanedUp { get; private set; }

    internal DateTime DisconnectedTimestamp
    {
      get { return _disconnectedTimestamp; }
    }

    internal ServiceAccessInfo AccessInfo
    {
      get { return _accessInfo; }
      private set { _SetAccessInfo(value); }
    }

    #endregion Properties
    #region Internal Properties  

    /// <summary>
    /// Holds an FENVEZA Exam until it closed.
    /// </summary>
    internal FENVEZAExam Exam { get; set; }
    internal IConfigCache Config { get; set; }

    #region Device Settings Properties
    public PacketCompression Compression { get; set; }
    #endregion Device Settings Properties

    #endregion Internal Properties

    public void Close()
    {
      try {
        // Set first so that GetSessionStateBase rejects this state even if a later step fails.
        HasBeenCleanedUp = true; 
        // Each disposal step has its own catch, so a failure in one still lets the others and the
        // registry removal run.
        try
        {
          _OnClose();
        }
        catch (Exception ex)
        {
          _logger.Error(ex);
        }
        try
        {
          if (Exam != null)
          {
            Exam.Dispose();
            Exam = null;
          }
        }
        catch (Exception ex)
        {
          _logger.Error(ex);
        }
        try
        {
          if (Config != null)
          {
            Config.Dispose();
            Config = null;
          }
        }
        catch (Exception ex)
        {
          _logger.Error(ex);
        }
        SessionStateBase state = null;
        if (_sessionStates.TryRemove(AccessCode, out state))
        {
          _logger.Info("Removing SessionState: " + AccessCode.ToString());
        }
        else
        {
          _logger.Info("Failed to remove sessionState: " + AccessCode.ToString());
        }
      }
      catch (Exception ex)
      {
        _logger.Error(string.Format("Error while closing SessionState:"), ex);
      }
      finally
      {
        // Runs in every case; an exception from disconnecting the service leaves Close, and on the
        // timer path _CleanupInstance logs it.
        _CloseService();
      }
    }
    protected virtual void _OnClose()
    {
    }

    /// <summary>
    /// Fetching the proxy may create a fresh one if the cached proxy fails its ping. The service is
    /// then told of the disconnect, the channel is closed when it is a WCF communication object,
    /// and both proxy and provider are dropped.
    /// </summary>
    private void _CloseService()
    {
      var info = _GetPatientServiceInfo();
      info.ServiceDisconnect(AccessCode);

      if (info is ICommunicationObject)
      {
        ((info as ICommunicationObject)).Close();
      }
      _info = null;
      _provider = null;
    }

    public void SetPatientServiceInfoProvider(PatientServiceInfoProvider provider)
    {
      _provider = provider;
    }
    /// <summary>
    /// Reuses the cached proxy only while it answers Ping; otherwise the provider delegate supplies
    /// a new one.
    /// </summary>
    protected virtual IPatientServiceInfo _GetPatientServiceInfo()
    {
      if (!_PingInfo())
      {
        _logger.Debug("Getting new patient service info");
        _info = _provider();
      }
      return _info;
    }

    private bool _PingInfo()
    {
      if (_info == null)
      {
        return false;
      }
      try
      {
        _info.Ping();
        return true;
      }
      catch (Exception ex)
      {
        // A failed channel is aborted rather than closed, since closing a faulted WCF channel
        // throws.
        var comObject = _info as ICommunicationObject;
        if (comObject != null) comObject.Abort();
        _info = null;
        _logger.Info("Ping patient service info failed. It has been aborted.", ex);
        return false;
      }
    }

    /// <summary>
    /// Cleanup session state if connection is lost.
    /// </summary>
    private static void _CleanupInstance(object state)
    {
      // Called by the cleanup timer with the session as its state, and directly by the constructor
      // when access is refused.
      var session = state as SessionStateBase;
      try
      {
        // Session is torn down after time out!
        _logger.Info($"Cleaning up the session state of a lost connection: {session.AccessCode.ToString()}");
        session.Close();
      }
      catch (Exception ex)
      {
        _logger.Error("Error while cleaning up ReaderSessionState", ex);
      }
      finally
      {
        // regardless of what happens, make sure we always remove the timer entry and dispose of it
        _DisposeTimer(session.AccessCode);
      }
    }

    /// <summary>
    /// Removes the access code's timer from the registry and disposes it; an unknown code is
    /// ignored.
    /// </summary>
    private static void _DisposeTimer(Guid accessCode)
    {
      if (_cleanupTimers.ContainsKey(accessCode))
      {
        _cleanupTimers[accessCode].Dispose();
        System.Threading.Timer timer;
        _cleanupTimers.TryRemove(accessCode, out timer);

        if (timer != null) timer.Dispose();
      }
    }

    protected void _SetAccessInfo(ServiceAccessInfo value)
    {
      _accessInfo = value;
    }
  }

}
