using System;
using System.Data.SqlClient;
using log4net;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.Server.Data;
using Toolbox.Utils.Interfaces;

namespace ralvaTra.Patient.Desktop.Logics
{
    /// <summary>
    /// Direct SQL (no Entity Framework) over the local patient database of the workstation. Rows of
    /// this workstation carry its server id (its Server row of type Local); the others are copies of
    /// the main server's rows that each synchronization brings again.
    /// </summary>
    public static class NoEFdbPatman
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(NoEFdbPatman));

        private const string _ServerIdSql = "(SELECT ServerId FROM [dbo].[Server] WHERE ServerTypeId = @localServerType)";

        public static Guid GetServerId()
        {
            using (var connection = _Open())
            using (var command = _Command(connection, null, "SELECT " + _ServerIdSql))
                return (Guid)command.ExecuteScalar();
        }

        /// <summary>
        /// The licence of this workstation's server: the schema of its Server row and the signature
        /// parameter (null where missing).
        /// </summary>
        internal static void GetLicense(out string schema, out string signature)
        {
            using (var connection = _Open())
            using (var command = _Command(connection, null,
                "SELECT (SELECT LicenseSchema FROM [dbo].[Server] WHERE ServerTypeId = @localServerType), (SELECT Value FROM [dbo].[Parameter] WHERE ParameterId = @signature)"))
            {
                command.Parameters.AddWithValue("@signature", Parameters.LicenseSignature);
                using (var reader = command.ExecuteReader())
                {
                    reader.Read();
                    schema = reader[0] as string;
                    signature = reader[1] as string;
                }
            }
        }

        /// <summary>
        /// True while a verify-and-delete task on a local exam has not ended.
        /// </summary>
        public static bool IsAnyExamNeedingVerifyAndDelete()
        {
            using (var connection = _Open())
            using (var command = _Command(connection, null,
                "SELECT COUNT(*) FROM [dbo].[Task] WHERE TaskTypeId = @taskType AND (TaskStatus & @active) <> 0"))
            {
                command.Parameters.AddWithValue("@taskType", FixedTaskTypes.VerifyAndDeleteLocalExamData);
                command.Parameters.AddWithValue("@active", (int)TaskStatus.Active);
                return (int)command.ExecuteScalar() > 0;
            }
        }

        /// <summary>
        /// After a synchronization: the local exams whose data the server verified and deleted
        /// (verify-and-delete task completed) are marked deleted, and so are the local patients left
        /// with no exam that is not deleted. Returns the counts or the error.
        /// </summary>
        public static string DeleteFinishedExamsVisitsAndPatients()
        {
            return _Execute(
                ("exams", "UPDATE [dbo].[Exam] SET Deleted = 1 WHERE Deleted = 0 AND ServerId = " + _ServerIdSql +
                          " AND ExamId IN (SELECT ExamId FROM [dbo].[Task] WHERE TaskTypeId = @taskType AND TaskStatus = @completed)"),
                ("patients", "UPDATE [dbo].[Patient] SET Deleted = 1 WHERE Deleted = 0 AND ServerId = " + _ServerIdSql +
                             " AND EXISTS (SELECT 1 FROM [dbo].[Visit] v JOIN [dbo].[Exam] e ON e.VisitId = v.VisitId WHERE v.PatientId = Patient.PatientId)" +
                             " AND NOT EXISTS (SELECT 1 FROM [dbo].[Visit] v JOIN [dbo].[Exam] e ON e.VisitId = v.VisitId WHERE v.PatientId = Patient.PatientId AND e.Deleted = 0)"));
        }

        /// <summary>
        /// Right after a synchronization: the main server's copies nothing here uses any more are
        /// removed - exams never recorded on this workstation and without a local task, then visits
        /// without exams (with their permissions), then patients without visits. Returns the counts
        /// or the error.
        /// </summary>
        public static string DeleteUnusedExamsVisitsAndPatients()
        {
            const string notLocal = " <> " + _ServerIdSql;
            return _Execute(
                ("exams", "DELETE FROM [dbo].[Exam] WHERE ServerId" + notLocal + " AND RecordedPath IS NULL AND LocalPath IS NULL" +
                          " AND NOT EXISTS (SELECT 1 FROM [dbo].[Task] t WHERE t.ExamId = Exam.ExamId)"),
                ("visit permissions", "DELETE FROM [dbo].[VisitPermission] WHERE VisitId IN (SELECT VisitId FROM [dbo].[Visit] v WHERE v.ServerId" + notLocal +
                                      " AND NOT EXISTS (SELECT 1 FROM [dbo].[Exam] e WHERE e.VisitId = v.VisitId))"),
                ("visits", "DELETE FROM [dbo].[Visit] WHERE ServerId" + notLocal + " AND NOT EXISTS (SELECT 1 FROM [dbo].[Exam] e WHERE e.VisitId = Visit.VisitId)"),
                ("patients", "DELETE FROM [dbo].[Patient] WHERE ServerId" + notLocal + " AND NOT EXISTS (SELECT 1 FROM [dbo].[Visit] v WHERE v.PatientId = Patient.PatientId)"));
        }

        /// <summary>
        /// Runs the statements in one transaction: all or nothing.
        /// </summary>
        private static string _Execute(params (string what, string sql)[] statements)
        {
            try
            {
                var result = new System.Text.StringBuilder();
                using (var connection = _Open())
                using (var transaction = connection.BeginTransaction())
                {
                    foreach (var statement in statements)
                        using (var command = _Command(connection, transaction, statement.sql))
                        {
                            command.Parameters.AddWithValue("@taskType", FixedTaskTypes.VerifyAndDeleteLocalExamData);
                            command.Parameters.AddWithValue("@completed", (int)TaskStatus.Completed);
                            result.Append(statement.what).Append(": ").Append(command.ExecuteNonQuery()).Append("; ");
                        }
                    transaction.Commit();
                }
                return result.ToString();
            }
            catch (Exception e)
            {
                _logger.Error(e);
                return "failed: " + e.Message;
            }
        }

        private static SqlConnection _Open()
        {
            var connection = new SqlConnection(ConnectionStringHelper.OldConnectionString);
            connection.Open();
            return connection;
        }

        internal static SqlCommand _Command(SqlConnection connection, SqlTransaction transaction, string sql)
        {
            var command = new SqlCommand(sql, connection, transaction);
            command.Parameters.AddWithValue("@localServerType", ServerTypes.Local);
            return command;
        }

        internal static void _Execute(Action<SqlConnection, SqlTransaction> statements)
        {
            using (var connection = _Open())
            using (var transaction = connection.BeginTransaction())
            {
                statements(connection, transaction);
                transaction.Commit();
            }
        }
    }
}
