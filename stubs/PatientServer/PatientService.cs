// Stands in for the patient server's IPatientData service (031 ralvaTra.Server, not in the repo): only the
// operations the CentrumAPI / PatientDataSource jobs call that can run under Mono, with the data kept in memory.
// Exam, Visit and User operations are left out: those 025 types cannot be loaded under Mono (Bed holds WPF
// types), so a contract naming them cannot even be hosted there.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.ServiceModel;
using System.Text;
using log4net;
using ralvaTra.Patient.Data;

namespace ralvaTra.Server
{
    using Patient = ralvaTra.Patient.Data.Patient;

    /// <summary>
    /// The part of IPatientData (same contract name, namespace and actions) that the stand-in answers;
    /// any other operation is refused by WCF as an unknown action.
    /// </summary>
    [ServiceContract(Name = "IPatientData", Namespace = "http://tempuri.org/", SessionMode = SessionMode.Required)]
    public interface IPatientDataOperations
    {
        [OperationContract]
        bool Connected();
        [OperationContract]
        string GetServerVersion();
        [OperationContract]
        ServerInfo GetServerInfo();
        [OperationContract]
        bool Ping();
        [OperationContract]
        void Logout();
        [OperationContract]
        bool IsActivated();
        [OperationContract]
        Patient[] GetPatients(Patient filter);
        [OperationContract]
        bool InsertPatient(Patient patient);
    }

    /// <summary>
    /// The server's data: users (name and password hash) and patients.
    /// </summary>
    public class PatientStore
    {
        public readonly Guid ServerId = Guid.NewGuid();
        private readonly Dictionary<string, byte[]> _passwordHashes = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
        private readonly List<Patient> _patients = new List<Patient>();

        private static byte[] _Hash(string password)
        {
            using (var sha = SHA256.Create())
                return sha.ComputeHash(Encoding.UTF8.GetBytes(password ?? ""));
        }

        public void AddUser(string userName, string password)
        {
            lock (this)
                _passwordHashes[userName] = _Hash(password);
        }

        public bool CheckPassword(string userName, string password)
        {
            byte[] hash;
            lock (this)
                return userName != null && _passwordHashes.TryGetValue(userName, out hash) && hash.SequenceEqual(_Hash(password));
        }

        public bool InsertPatient(Patient patient)
        {
            lock (this)
            {
                if (patient.PatientId == Guid.Empty || _patients.Any(p => p.PatientId == patient.PatientId))
                    return false;
                _patients.Add(patient);
                return true;
            }
        }

        /// <summary>
        /// Every field set in the filter must match: ids and social security number exactly, names by
        /// their start (any case), the date of birth by day.
        /// </summary>
        public Patient[] FindPatients(Patient filter)
        {
            Func<string, string, bool> starts = (value, part) => string.IsNullOrEmpty(part) || (value ?? "").StartsWith(part, StringComparison.OrdinalIgnoreCase);
            Func<string, string, bool> equals = (value, wanted) => string.IsNullOrEmpty(wanted) || value == wanted;
            lock (this)
                return _patients.Where(p => filter == null ||
                        (filter.PatientId == Guid.Empty || p.PatientId == filter.PatientId) &&
                        equals(p.Id, filter.Id) && equals(p.SocialSecurityNumber, filter.SocialSecurityNumber) &&
                        starts(p.FirstName, filter.FirstName) && starts(p.LastName, filter.LastName) &&
                        (!filter.DateOfBirth.HasValue || p.DateOfBirth.HasValue && p.DateOfBirth.Value.Date == filter.DateOfBirth.Value.Date))
                    .OrderBy(p => p.LastName).ToArray();
        }
    }

    /// <summary>
    /// One instance per client session. The real server takes the user name and password from the
    /// UserName token of its Message security, which Mono's WCF lacks; over the stand-in's unsecured
    /// net.tcp they come as two headers (CredentialsNamespace) on the session's Connected call.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class PatientService : IPatientDataOperations
    {
        public const string CredentialsNamespace = "http://client-headers.example";
        private static readonly ILog _logger = LogManager.GetLogger(typeof(PatientService));
        private string _user;

        private static PatientStore _Store
        {
            get { return ((PatientServerHost)OperationContext.Current.Host).Store; }
        }

        private void _CheckLoggedIn()
        {
            if (_user == null)
                throw new FaultException("Not logged in");
        }

        private static string _Header(string name)
        {
            var headers = OperationContext.Current.IncomingMessageHeaders;
            int index = headers.FindHeader(name, CredentialsNamespace);
            return index < 0 ? null : headers.GetHeader<string>(index);
        }

        public bool Connected()
        {
            string user = _Header("UserName");
            if (!_Store.CheckPassword(user, _Header("Password")))
            {
                _logger.Warn("Login refused for " + user);
                throw new FaultException(new FaultReason("Invalid username or password"), new FaultCode(FaultCodes.InvalidUsernameOrPassword, CredentialsNamespace));
            }
            _user = user;
            return true;
        }

        public string GetServerVersion()
        {
            return typeof(Patient).Assembly.GetName().Version.ToString();
        }

        public ServerInfo GetServerInfo()
        {
            _CheckLoggedIn();
            return new ServerInfo { ServerId = _Store.ServerId, ServerUtcTimeTicks = DateTime.UtcNow.Ticks };
        }

        public bool Ping()
        {
            return true;
        }

        public void Logout()
        {
            _user = null;
        }

        /// <summary>
        /// The stand-in has no licence: it answers as a server running without activation.
        /// </summary>
        public bool IsActivated()
        {
            _CheckLoggedIn();
            return false;
        }

        public Patient[] GetPatients(Patient filter)
        {
            _CheckLoggedIn();
            return _Store.FindPatients(filter);
        }

        public bool InsertPatient(Patient patient)
        {
            _CheckLoggedIn();
            return _Store.InsertPatient(patient);
        }
    }
}
