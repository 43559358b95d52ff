// Stand-in for SQL Server Management Objects (Microsoft.SqlServer.Management.Common / .Smo), only
// what the config-database creation calls: a script runs on the open SqlConnection, batch by batch
// (split at GO lines, as SMO does), in the named database.
using System;
using System.Data.SqlClient;
using System.Text.RegularExpressions;
using Microsoft.SqlServer.Management.Common;

namespace Microsoft.SqlServer.Management.Common
{
    public class ServerConnection
    {
        public ServerConnection(SqlConnection sqlConnection) { SqlConnectionObject = sqlConnection; }

        public SqlConnection SqlConnectionObject { get; }
    }

    public class ExecutionFailureException : Exception
    {
        public ExecutionFailureException(string message, Exception innerException) : base(message, innerException) { }
    }
}

namespace Microsoft.SqlServer.Management.Smo
{
    public class Server
    {
        public Server(ServerConnection serverConnection)
        {
            ConnectionContext = serverConnection;
            Databases = new DatabaseCollection(this);
        }

        public ServerConnection ConnectionContext { get; }
        public DatabaseCollection Databases { get; }
    }

    public class DatabaseCollection
    {
        private readonly Server _server;

        internal DatabaseCollection(Server server) { _server = server; }

        /// <summary>
        /// This gives a new Database for any name, even one that does not exist, while SMO's
        /// collection gives null for an unknown name.
        /// </summary>
        public Database this[string name] { get { return new Database(_server, name); } }
    }

    public class Database
    {
        private static readonly Regex _batchSeparator = new Regex(@"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase);

        internal Database(Server parent, string name) { Parent = parent; Name = name; }

        public Server Parent { get; }
        public string Name { get; }

        public void ExecuteNonQuery(string sqlCommand)
        {
            var connection = Parent.ConnectionContext.SqlConnectionObject;
            try
            {
                connection.ChangeDatabase(Name);
                foreach (var batch in _batchSeparator.Split(sqlCommand))
                {
                    if (batch.Trim().Length == 0) continue;
                    using (var cmd = new SqlCommand(batch, connection))
                    {
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (SqlException ex)
            {
                throw new ExecutionFailureException("An exception occurred while executing a Transact-SQL statement or batch.", ex);
            }
        }
    }
}
