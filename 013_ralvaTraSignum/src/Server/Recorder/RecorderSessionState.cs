/*
 * Keeps recorder session state per access code in the base class's shared dictionary, returning
 * the stored entry for a known code or creating and registering a new one, and marking it
 * connected. On close it closes any file assembler, then records a license use for the exam,
 * choosing the video operation when HasVideo is set, before running the base close.
 */
using ralvaTra.Patient.Data;
using ralvaTra.Signum.Data;
using log4net;
using System;
using System.Collections.Generic;

namespace ralvaTra.Signum.Server.Recorder
{
    class RecorderSessionState : SessionStateBase
    {
        #region Properties

        protected override TimeSpan _CleanupTimerDueTime
        {
            // Seven days is the due time for the base class's cleanup timer.
            get { return TimeSpan.FromDays( 7 ); }
        }

        public FileAssembler FileAssembler { get; set; }

        public bool HasVideo { get; set; }

        #endregion

        #region Singelton

        internal static RecorderSessionState GetRecorderSessionState(
            Guid accessCode,
            PatientServiceInfoProvider patientServiceInfoProvider )
        {
            if (accessCode == Guid.Empty)
            {
                throw new ArgumentException("Must specify a non-empty access code");
            }


            SessionStateBase sessionState = null;

            if (_sessionStates.ContainsKey(accessCode))
            {
                sessionState = _sessionStates[accessCode];

                // A cleaned-up entry is removed and ReaderConnectionLostException is thrown, so a
                // later call with the same code builds a fresh state.
                if (sessionState.HasBeenCleanedUp)
                {
                    _sessionStates.TryRemove(accessCode, out _);
                    throw new ReaderConnectionLostException();
                }
                else if (!sessionState.IsConnected)
                {
                    _logger.Info("Returning the previous (disconnected) session state");
                }
            }
            else
            {
                sessionState = new RecorderSessionState(accessCode, patientServiceInfoProvider);
                _sessionStates.TryAdd(accessCode, sessionState);
            }

            // Both reused and new states are flagged connected; the "as" cast yields null if the
            // stored entry is another SessionStateBase subtype.
            sessionState.IsConnected = true;
            return sessionState as RecorderSessionState;
        }

        #endregion Singelton
        
        #region CTor

        private RecorderSessionState( Guid accessCode, PatientServiceInfoProvider patientServiceInfoProvider )
            : base(accessCode, patientServiceInfoProvider)
        {

        } // RecorderSessionState()

        #endregion CTor

        #region SessionState

        protected override void _OnClose()
        {
            if (FileAssembler != null)
            {
                FileAssembler.Close();
            }


			// A license failure is only logged, so base._OnClose still runs.
			try
			{
				_UseLicense();
			}
			catch( Exception e )
			{
				_logger.Error( "Use license failed", e );
			}

			base._OnClose();
        }


		private void _UseLicense()
		{
			// Video sessions use DataImportVideo and others use DataImport; the call also passes
			// the exam id, user id, exam duration and channel count.
			var licensedOperation = HasVideo ? LicensedOperations.DataImportVideo : LicensedOperations.DataImport;
			_GetPatientServiceInfo().UseLicense( licensedOperation, Exam.ExamId, AccessInfo.UserInfo.Id, Exam.Segments.ExamDuration, Exam.ChannelCount );
		} 

        #endregion SessionState

        #region Member

        private static ILog _logger = LogManager.GetLogger(typeof(RecorderSessionState));

        #endregion Member
    } // class RecorderSessionState
} // namespace ralvaTra.Signum.Server.Recorder
