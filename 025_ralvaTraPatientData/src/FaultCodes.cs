/*
 * Each property returns one fixed upper-case string code, and the same literal on every call, so
 * matching depends on the returned string rather than on the property name; for example,
 * ClientIncompatible returns CLIENT_IS_INCOMPATIBLE and AcquireRemoteServerLoginFailed returns
 * ACQUIRE_REMOTE_SERVER_LOGIN_FAIL.
 */
namespace ralvaTra.Patient.Data
{
    public static class FaultCodes
    {
        public static string InvalidUsernameOrPassword { get { return "INVALID_USERNAME_OR_PASSWORD"; } }
        public static string UserHasBeenLockedOut { get { return "USER_HAS_BEEN_LOCKED_OUT"; } }


        public static string ClientIncompatible
        {
            get
            {
                return "CLIENT_IS_INCOMPATIBLE";
            }
        }

        public static string AcquireNoServerConnection
        {
            get
            {
                return "ACQUIRE_NO_SERVER";
            }
        }

        public static string AcquireSynchronizeConfigDb
        {
            get
            {
                return "ACQUIRE_SYNC_CONFIG_DB";
            }
        }

        public static string AcquireRemoteServerLoginFailed
        {
            get
            {
                return "ACQUIRE_REMOTE_SERVER_LOGIN_FAIL";
            }
        }

        public static string PasswordExpired
        {
            get
            {
                return "PASSWORD_EXPIRED";
            }
        }

        public static string InvalidInDomain
        {
            get { return "INVALID_IN_DOMAIN"; }
        }

        #region Remote Control Error Codes

        /// <summary>
        /// The remote-control codes follow the same pattern, and the string can also differ from
        /// the property name here: RemoteControlAlreadyActive returns REMOTE_CONTROL_IN_PROCESS.
        /// </summary>
        public static string UnknownRemoteControlError
        {
            get { return "UNKNOWN_REMOTE_CONTROL_ERROR"; }
        }

        public static string RecordingExamNotFound
        {
            get { return "RECORDING_EXAM_NOT_FOUND"; }
        }

        public static string ExamRemoteControlNotAvailable
        {
            get { return "EXAM_REMOTE_CONTROL_NOT_AVAILABLE"; }
        }

        public static string RemoteControlAlreadyActive
        {
            get { return "REMOTE_CONTROL_IN_PROCESS"; }
        }

        #endregion

    }
}
