/*
 * Replaces the rows of the listed SQL Server tables inside one transaction. Constraint checking is
 * switched off on every table, each listed table is emptied and refilled from its insert
 * statements in order, and then checking is switched back on and the transaction committed. Errors
 * are logged and rethrown. A transaction left uncommitted is rolled back when the connection is
 * disposed.
 */
using System;
using System.Diagnostics;
using ralvaTra.Patient.Data;
using System.Data.SqlClient;
using System.Data;
using log4net;

namespace ralvaTra.Acquire.ViewModels.PatientClientLogics
{
    public class DatabaseSynchronizeHelper
    {
        private static ILog _logger = LogManager.GetLogger(typeof(DatabaseSynchronizeHelper));
        /// <summary>
        /// Table names and insert statements are placed into the SQL text verbatim. A table whose
        /// DbInsertScript is null is left empty. Re-enabling with CHECK CONSTRAINT ALL does not
        /// revalidate the rows inserted while checks were off.
        /// </summary>
        public static void OverrideTableData(DbTableScripts scripts, string connectionString)
        {
            try
            {
                using(SqlConnection connection = new SqlConnection(connectionString))
                {
                    connection.Open();
                    // SqlClient requires each command on a connection with a pending local
                    // transaction to have that transaction assigned, which is why every command
                    // below sets Transaction.
                    var transaction = connection.BeginTransaction("SynchronizeTransaction");
                    
                    var cmdIgnoreForeignKeys = connection.CreateCommand();
                    cmdIgnoreForeignKeys.CommandType = CommandType.StoredProcedure;
                    // sp_MSForEachTable runs @command1 once per user table, putting each table
                    // name in place of the ?.
                    cmdIgnoreForeignKeys.CommandText = "sp_MSForEachTable";
                    cmdIgnoreForeignKeys.Parameters.Add(new SqlParameter("@command1", "ALTER TABLE ? NOCHECK CONSTRAINT ALL"));
                    cmdIgnoreForeignKeys.Transaction = transaction;
                    cmdIgnoreForeignKeys.ExecuteNonQuery();
                    
                    foreach (var tableScript in scripts.Scripts)
                    {
                        _logger.Debug($"Synchronizing table: {tableScript.DbTableName}");
                        var tableDeleteCommand = connection.CreateCommand();
                        tableDeleteCommand.CommandText = $"delete from {tableScript.DbTableName}";
                        tableDeleteCommand.Transaction = transaction;
                        tableDeleteCommand.ExecuteNonQuery();
                        if (tableScript.DbInsertScript != null)
                        {
                            for (int i = 0; i < tableScript.DbInsertScript.Length; ++i)
                            {
                                string query = tableScript.DbInsertScript[i];
                                _logger.Debug($"Trying to insert #{i}: {query}");
                                var dbInsertCommand = connection.CreateCommand();
                                dbInsertCommand.CommandText = query;
                                dbInsertCommand.Transaction = transaction;
                                dbInsertCommand.ExecuteNonQuery();
                            }
                        }
                    }

                    var cmdEnableForeignKeys = connection.CreateCommand();
                    cmdEnableForeignKeys.CommandType = CommandType.StoredProcedure;
                    cmdEnableForeignKeys.CommandText = "sp_MSForEachTable";
                    cmdEnableForeignKeys.Parameters.Add(new SqlParameter("@command1", "ALTER TABLE ? CHECK CONSTRAINT ALL"));
                    cmdEnableForeignKeys.Transaction = transaction;
                    cmdEnableForeignKeys.ExecuteNonQuery();

                    // Reached only if every command succeeded. Any earlier exception skips it, so
                    // none of the deletes or inserts are kept.
                    transaction.Commit();
                }
            }
            catch(Exception ex)
            {
                _logger.Error(ex);
                throw;
            }
        }
    }
}
