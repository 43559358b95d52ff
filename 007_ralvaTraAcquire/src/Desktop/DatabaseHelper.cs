using System;
using System.Data.SqlClient;
using System.Threading;
using log4net;

namespace ralvaTra.Patient.Desktop.Logics
{
    public static class DatabaseHelper
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(DatabaseHelper));

        /// <summary>
        /// Tries to open the database until it answers or the timeout has passed; then the last error
        /// is thrown (the local SQL server may still be starting with the workstation).
        /// </summary>
        public static void EnsureDbConnection(string connectionString, TimeSpan timeout)
        {
            DateTime end = DateTime.UtcNow + timeout;
            while (true)
            {
                try
                {
                    using (var connection = new SqlConnection(connectionString))
                        connection.Open();
                    return;
                }
                catch (Exception e)
                {
                    if (DateTime.UtcNow >= end)
                        throw;
                    _logger.Info("Waiting for database: " + e.Message);
                    Thread.Sleep(1000);
                }
            }
        }
    }
}
