using System;
using System.Linq;
using System.Security.Cryptography;
using System.ServiceProcess;

namespace ralvaTra.Patient.Server
{
    /// <summary>
    /// Password hashes of patient users: PBKDF2 (HMAC-SHA1, 10000 iterations, 32 bytes) over a random 16-byte salt, both Base64.
    /// </summary>
    public static class PatientUserValidator
    {
        public static string GeneratePBKDF2Salt()
        {
            var salt = new byte[16];
            using (var rng = RandomNumberGenerator.Create())
                rng.GetBytes(salt);
            return Convert.ToBase64String(salt);
        }

        public static string CalculatePBKDF2Hash(string salt, string password)
        {
            using (var pbkdf2 = new Rfc2898DeriveBytes(password, Convert.FromBase64String(salt), 10000))
                return Convert.ToBase64String(pbkdf2.GetBytes(32));
        }
    }
}

namespace ralvaTra.Patient.Server
{
    public static class Roles
    {
        /// <summary>
        /// The role a user created on this desktop gets: the role of its built-in admin user.
        /// </summary>
        public static Guid DefaultRoleId
        {
            get
            {
                using (var pdb = new ralvaTra.Patient.Data.PatientEntities(ralvaTra.Patient.Server.Data.ConnectionStringHelper.ConnectionString))
                    return pdb.Users.Where(u => u.Login == "admin").Select(u => u.RoleId).First();
            }
        }
    }
}

namespace ralvaTra.Patient.Server.Config.ViewModels
{
    /// <summary>
    /// The administrator settings of a configuration wizard (only created by the Acquire wizard).
    /// </summary>
    public class AdministratorViewModel : Toolbox.Utils.ViewModelBase
    {
        public AdministratorViewModel(bool isServer, bool isDesktop)
        {
        }
    }
}

namespace ralvaTra.Server.Config.Wizard.ViewModels
{
    public static class WindowsServiceHelper
    {
        /// <summary>
        /// Starts the Windows service unless it runs; waits up to timeoutMilliseconds for it when wait is set.
        /// </summary>
        public static void StartService(string serviceName, int timeoutMilliseconds, bool wait)
        {
            using (var service = new ServiceController(serviceName))
            {
                if (service.Status == ServiceControllerStatus.Running)
                    return;
                service.Start();
                if (wait)
                    service.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromMilliseconds(timeoutMilliseconds));
            }
        }
    }
}
