using System.Data.SqlClient;
using log4net;
using ralvaTra.Patient.Server.Data;

namespace ralvaTra.Patient.Desktop.Logics
{
    public static class DesktopDatabaseHelper
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(DesktopDatabaseHelper));

        /// <summary>
        /// Gives a Windows account access to the local patient database: its SQL Server login and
        /// database user are created when missing, and it joins db_owner (owner) or the reader and
        /// writer roles.
        /// </summary>
        public static void CreateDbUser(string windowsLogin, bool owner)
        {
            _logger.Info("Creating database user for " + windowsLogin);
            const string sql =
                "IF SUSER_ID(@login) IS NULL EXEC(N'CREATE LOGIN ' + QUOTENAME(@login) + N' FROM WINDOWS'); " +
                "IF USER_ID(@login) IS NULL EXEC(N'CREATE USER ' + QUOTENAME(@login) + N' FOR LOGIN ' + QUOTENAME(@login)); " +
                "IF @owner = 1 EXEC sp_addrolemember N'db_owner', @login " +
                "ELSE BEGIN EXEC sp_addrolemember N'db_datareader', @login; EXEC sp_addrolemember N'db_datawriter', @login; END";
            using (var connection = new SqlConnection(ConnectionStringHelper.OldConnectionString))
            using (var command = new SqlCommand(sql, connection))
            {
                command.Parameters.AddWithValue("@login", windowsLogin);
                command.Parameters.AddWithValue("@owner", owner);
                connection.Open();
                command.ExecuteNonQuery();
            }
        }
    }
}
