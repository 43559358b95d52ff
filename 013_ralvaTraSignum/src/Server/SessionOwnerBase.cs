/*
 * Base for service sessions that tie a caller's access code to shared session state and to a
 * patient-service connection. The constructor stores the access code and looks up the session
 * state for it, turning any failure into a FaultException for the caller. Derived classes read the
 * exam, configuration, compression and access info through the property helpers, all of which go
 * through _State and so need it set. CloseExam releases the state and marks the session closed.
 * Dispose closes the patient-service channel and, if the session is still open, marks its state
 * disconnected.
 */
using System;
using System.ServiceModel;
using ralvaTra.Server;
using ralvaTra.Signum.LittleHelper.Wcf;
using ralvaTra.Patient.Extensions;
using ralvaTra.Signum.Data;
using log4net;

namespace ralvaTra.Signum.Server
{
    public class SessionOwnerBase
    {
        /// <summary>
        /// Set once by CloseExam; it makes CloseExam idempotent and stops Dispose from touching the
        /// state afterwards.
        /// </summary>
        private bool _closed;

        private static ILog _logger = LogManager.GetLogger(typeof(SessionOwnerBase));

        protected Guid _AccessCode { get; set; }

        protected IPatientServiceInfo _PatientServiceInfo { get; set; }

        /// <summary>
        /// With init false no state is loaded, so a derived class must call _InitState before any
        /// property helper, which would otherwise dereference a null _State. _InitState calls
        /// virtual members, so overrides in derived classes run before the derived constructor
        /// body.
        /// </summary>
        public SessionOwnerBase(Guid accessCode, bool init = true)
        {
            try
            {
                if (init)
                    _InitState(accessCode);
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                // Only the message crosses the service boundary; the original exception is kept in
                // the log.
                throw new FaultException(ex.Message);
            }
        }

        /// <summary>
        /// Stores a long-lived connection that Dispose later closes through
        /// _ClosePatientServiceInfo.
        /// </summary>
        protected virtual void _Connect()
        {
            _PatientServiceInfo = _GetPatientServiceInfo();
        }

        protected void _InitState(Guid accessCode)
        {
            _AccessCode = accessCode;
            _State = _GetSessionState();
        }

        /// <summary>
        /// A close that fails or exceeds timeoutSecs falls back to Abort. A value that is not a
        /// communication object arrives here as null, because the caller uses an as-cast, and is
        /// ignored.
        /// </summary>
        protected void _CloseCommObject(ICommunicationObject communicationObject, int timeoutSecs = 2)
        {
            if (communicationObject == null)
                return;

            try
            {
                communicationObject.Close(TimeSpan.FromSeconds(timeoutSecs));
            }
            catch (Exception ex)
            {
                communicationObject.Abort();
                _logger.Info($"Failed to close communication object {communicationObject.GetType().Name}. It has been " +
                             "aborted.", ex);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose(false) only logs. The channel is closed first, so this happens even when the
        /// session is already closed or has no state.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            _logger.Debug("Disposing");
            if (!disposing)
                return;

            try
            {
                _ClosePatientServiceInfo();
                if (_closed)
                    return;

                if (_State == null)
                    return;

                _State.IsConnected = false;
            }
            catch (FaultException ex)
            {
                // A fault whose message mentions access, in any letter case, means the session is
                // already gone and only produces a warning. Any other fault propagates to the
                // caller of Dispose, and so does any other exception after it is logged.
                if (ex.Message.ToLower().Contains("access"))
                {
                    // ok - no access anymore => all is good
                    _logger.Warn("probably just an old instance being disposed", ex);
                }
                else
                {
                    throw;
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                throw;
            }
        }

        /// <summary>
        /// Opens a new connection for each call instead of using _PatientServiceInfo; the lambda
        /// returns true only because the helper expects a result.
        /// </summary>
        protected void _PerformPatientServiceInfoAction(Action<IPatientServiceInfo> action)
        {
            WcfHelper.PerformServiceActionAndClose(_GetPatientServiceInfo(), patientServiceInfo =>
                {
                    action((IPatientServiceInfo)patientServiceInfo);
                    return true;
                });
        }

        protected void _ClosePatientServiceInfo()
        {
            _CloseCommObject(_PatientServiceInfo as ICommunicationObject);
        }

        /// <summary>
        /// After this the property helpers fail because _State is null, and the access code is
        /// empty.
        /// </summary>
        public void CloseExam()
        {
            if (_closed)
                return;

            if (_State != null)
            {
                _State.Close();
                _State = null;
            }

            _AccessCode = Guid.Empty;
            _closed = true;
        }
        #region Property helpers

        /// <summary>
        /// Expression-bodied, so each read goes to the current _State rather than to a copy taken
        /// earlier.
        /// </summary>
        protected ServiceAccessInfo _AccessInfo => _State.AccessInfo;

        protected virtual SessionStateBase _State { get; set; }

        protected PacketCompression _Compression { get => _State.Compression; set => _State.Compression = value; }

        protected IConfigCache _ConfigData { get => _State.Config; set => _State.Config = value; }

        protected FENVEZAExam _Exam { get => _State.Exam; set => _State.Exam = value; }

        #endregion

        /// <summary>
        /// An empty access code is rejected before any lookup; _GetPatientServiceInfo is passed as
        /// a factory rather than as an open connection.
        /// </summary>
        protected virtual SessionStateBase _GetSessionState()
        {
            if (_AccessCode == Guid.Empty)
            {
               throw new InvalidOperationException("Must set access code first");
            }

            return SessionStateBase.GetSessionStateBase(_AccessCode, _GetPatientServiceInfo);
        }

        protected virtual string _PatientServicePipeName => null;

        protected virtual IPatientServiceInfo _GetPatientServiceInfo()
        {
            return PatientServiceInfo.ConnectToPatientService(_PatientServicePipeName);
        }

        /// <summary>
        /// Reads the access code from the non-anonymous caller's identity name if it parses as a
        /// Guid, otherwise from the AccessCode message header. A missing header makes GetHeader
        /// throw. Every failure, including the faults thrown here, is logged and rethrown as a
        /// FaultException that carries only the message.
        /// </summary>
        protected static Guid _ParseAccessCode()
        {
            try
            {
                if (ServiceSecurityContext.Current != null && !ServiceSecurityContext.Current.IsAnonymous)
                {
                    var identityName = ServiceSecurityContext.Current.PrimaryIdentity.Name;
                    Guid accessCode;
                    if (!(Guid.TryParse(identityName, out accessCode) ||
                          Guid.TryParse(OperationContext.Current.IncomingMessageHeaders.GetHeader<string>("AccessCode",
                              "http://ieeg.fenmerio.com"), out accessCode)))
                    {
                        _logger.Info("Invalid access code specified");
                        throw new FaultException(new AccessViolationException("Invalid access code").ToString());
                    }
                    return accessCode;
                }
                else
                {
                    _logger.Info("No access code specified");
                    throw new FaultException(new AccessViolationException("Invalid access code").ToString());
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                throw new FaultException(ex.Message);
            }
        }
    }
}
