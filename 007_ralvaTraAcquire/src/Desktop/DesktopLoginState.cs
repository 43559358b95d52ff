using System;
using System.Collections.Generic;
using System.ServiceModel;
using log4net;
using ralvaTra.Patient.Client.Logics;
using ralvaTra.Patient.Data;

namespace ralvaTra.Patient.Desktop.Logics
{
    /// <summary>
    /// Login to the desktop patient server of this workstation: each login opens a new desktop
    /// patient data session with the user's credentials.
    /// </summary>
    public abstract class DesktopLoginState : LoginState
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(DesktopLoginState));
        private DesktopPatientData _desktopPatientData;

        protected DesktopLoginState(string clientId) : base(clientId)
        {
        }

        protected abstract DesktopPatientData _CreatePatientData(Guid sessionId, string username, string password);

        /// <summary>
        /// The patient data a login hands out: the desktop session unless a derived state joins it with more.
        /// </summary>
        protected virtual IPatientData _GetPatientData()
        {
            return _desktopPatientData;
        }

        /// <summary>
        /// Called when the desktop session is open, before the login hands out its patient data.
        /// </summary>
        protected virtual void _PatientDataReady()
        {
        }

        /// <summary>
        /// The state stays logged out when the session cannot be opened or the privilege check fails.
        /// </summary>
        public override void Login(IConnection connection, string username, string password, bool bypassMinimumClientVersion)
        {
            _logger.Info("Login to the desktop server, user: " + username);
            IsLoggedIn = false;
            LoggedInUser = null;
            PatientData = null;
            try
            {
                _desktopPatientData = _CreatePatientData(Guid.NewGuid(), username, password);
            }
            catch (EndpointNotFoundException)
            {
                throw new FaultException<LoginFault>(new LoginFault(LoginFaultTypes.ServerNotFoundFault, null, "ServerNotFoundError", null, null));
            }
            try
            {
                _PatientDataReady();
                IPatientData service = _GetPatientData();
                _CheckPrivileges(service);
                CurrentConnection = connection;
                LoggedInUser = _desktopPatientData.GetLoggedInUser();
                PatientData = service;
                IsLoggedIn = true;
            }
            catch
            {
                _LogoutDesktop(_desktopPatientData);
                _desktopPatientData = null;
                throw;
            }
            _SendPropertyChanged("LoginStatusChanged");
        }

        /// <summary>
        /// A desktop session that was not itself handed out (a derived state joined it with more) is
        /// logged out here.
        /// </summary>
        public override void Logout()
        {
            DesktopPatientData desktopPatientData = _desktopPatientData;
            bool handedOut = ReferenceEquals(PatientData, desktopPatientData);
            base.Logout();
            _desktopPatientData = null;
            if (desktopPatientData != null && !handedOut)
                _LogoutDesktop(desktopPatientData);
        }

        private static void _LogoutDesktop(DesktopPatientData desktopPatientData)
        {
            try
            {
                desktopPatientData.Logout();
            }
            catch (Exception e)
            {
                _logger.Error("Error logging out of the desktop server", e);
            }
        }

        /// <summary>
        /// Copies the main server's account of a user into the local database (the password the main server
        /// accepted, default group, site, site administration and group memberships), so the next local login
        /// finds it current.
        /// </summary>
        protected void SynchronizeUserOnDemand(Guid userId, string username, string password, Guid defaultGroupId,
            IEnumerable<Guid> userGroupIds, Guid siteId, bool siteAdmin)
        {
            _logger.Info("Synchronizing user " + username + " from the main server");
            NoEFdbPatman._Execute((connection, transaction) =>
            {
                using (var command = NoEFdbPatman._Command(connection, transaction,
                    "UPDATE [dbo].[User] SET Salt = @salt, Password2 = @password2, DefaultGroupId = @defaultGroupId, SiteId = @siteId, SiteAdmin = @siteAdmin WHERE UserId = @userId"))
                {
                    string salt = ralvaTra.Patient.Server.PatientUserValidator.GeneratePBKDF2Salt();
                    command.Parameters.AddWithValue("@salt", salt);
                    command.Parameters.AddWithValue("@password2", ralvaTra.Patient.Server.PatientUserValidator.CalculatePBKDF2Hash(salt, password));
                    command.Parameters.AddWithValue("@userId", userId);
                    command.Parameters.AddWithValue("@defaultGroupId", defaultGroupId == Guid.Empty ? (object)DBNull.Value : defaultGroupId);
                    command.Parameters.AddWithValue("@siteId", siteId);
                    command.Parameters.AddWithValue("@siteAdmin", siteAdmin);
                    command.ExecuteNonQuery();
                }
                _SetUserGroups(connection, transaction, userId, userGroupIds);
            });
        }

        /// <summary>
        /// Copies the main server's group memberships of a user and the permissions of the visit of
        /// an exam into the local database, so a local privilege check of that exam sees them.
        /// </summary>
        protected void SynchronizeUserPrivilegesOnDemand(Guid userId, string username, string password,
            IEnumerable<UserGroup> userGroups, Guid examId, List<VisitPermission> visitPermissions)
        {
            _logger.Info("Synchronizing privileges of user " + username + " on exam " + examId + " from the main server");
            var groupIds = new List<Guid>();
            foreach (var group in userGroups)
                groupIds.Add(group.UserGroupId);
            NoEFdbPatman._Execute((connection, transaction) =>
            {
                _SetUserGroups(connection, transaction, userId, groupIds);
                using (var command = NoEFdbPatman._Command(connection, transaction,
                    "DELETE FROM [dbo].[VisitPermission] WHERE VisitId = (SELECT VisitId FROM [dbo].[Exam] WHERE ExamId = @examId)"))
                {
                    command.Parameters.AddWithValue("@examId", examId);
                    command.ExecuteNonQuery();
                }
                foreach (var permission in visitPermissions)
                    using (var command = NoEFdbPatman._Command(connection, transaction,
                        "INSERT INTO [dbo].[VisitPermission] (UserGroupId, VisitId, AccessLevel, Deleted, LastUpdated, ServerId) " +
                        "SELECT @groupId, @visitId, @accessLevel, @deleted, @lastUpdated, @serverId WHERE EXISTS (SELECT 1 FROM [dbo].[UserGroup] WHERE UserGroupId = @groupId)"))
                    {
                        command.Parameters.AddWithValue("@groupId", permission.UserGroupId);
                        command.Parameters.AddWithValue("@visitId", permission.VisitId);
                        command.Parameters.AddWithValue("@accessLevel", permission.AccessLevel);
                        command.Parameters.AddWithValue("@deleted", (object)permission.Deleted ?? DBNull.Value);
                        command.Parameters.AddWithValue("@lastUpdated", (object)permission.LastUpdated ?? DBNull.Value);
                        command.Parameters.AddWithValue("@serverId", permission.ServerId);
                        command.ExecuteNonQuery();
                    }
            });
        }

        /// <summary>
        /// The user's memberships become the given groups, of those known locally.
        /// </summary>
        private static void _SetUserGroups(System.Data.SqlClient.SqlConnection connection, System.Data.SqlClient.SqlTransaction transaction,
            Guid userId, IEnumerable<Guid> userGroupIds)
        {
            using (var command = NoEFdbPatman._Command(connection, transaction, "DELETE FROM [dbo].[User2UserGroup] WHERE UserId = @userId"))
            {
                command.Parameters.AddWithValue("@userId", userId);
                command.ExecuteNonQuery();
            }
            foreach (Guid groupId in userGroupIds ?? new Guid[0])
                using (var command = NoEFdbPatman._Command(connection, transaction,
                    "INSERT INTO [dbo].[User2UserGroup] (UserGroupId, UserId) SELECT @groupId, @userId WHERE EXISTS (SELECT 1 FROM [dbo].[UserGroup] WHERE UserGroupId = @groupId)"))
                {
                    command.Parameters.AddWithValue("@groupId", groupId);
                    command.Parameters.AddWithValue("@userId", userId);
                    command.ExecuteNonQuery();
                }
        }
    }
}
