/*
 * WCF service contract, requiring a session, for logging in to a connection and then querying
 * login state, the logged-in connection, dual-connection flags and license warnings.
 */
using System;
using System.ServiceModel;
using System.Threading.Tasks;

namespace ralvaTra.Patient.Data
{
    [ServiceContract(SessionMode = SessionMode.Required)]
    public interface ILoginService
    {
        /// <summary>
        /// Name sets the wire name to OldLogin; without it this would clash with LoginAsync,
        /// because WCF drops the Async suffix from Task-returning operations and names that one
        /// Login too.
        /// </summary>
        [OperationContract(Name = "OldLogin")]
        [FaultContract(typeof(LoginFault))]
        void Login(Guid connectionId, string username, string password, bool bypassMinimumClientVersion);

        /// <summary>
        /// Same fault handling as Login, with an exam id added to the credentials.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(LoginFault))]
        void LoginCheckPrivileges(Guid connectionId,string username,string password,Guid examID);

        [OperationContract]
        [FaultContract(typeof(LoginFault))]
        System.Threading.Tasks.Task LoginAsync(Connection connection,string username, string password);

        [OperationContract]
        bool IsLoggedIn();

        [OperationContract]
        void SubscribeToChanges();

        [OperationContract]
        bool IsAcquire();

        [OperationContract]
        bool ShouldBeDualConnection();
        
        [OperationContract]
        bool IsDualDonnection();
        
        [OperationContract]
        Connection GetLoggedInConnection();

        [OperationContract]
        bool EnableUpgradeService();

        /// <summary>
        /// Also declares LoginFault, so this check can fail with a typed fault too.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(LoginFault))]
        string CheckLicensewWarning();

    }
}
