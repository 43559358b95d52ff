/*
 * Holds a SQL Server host name and an optional instance name, and joins them as "server\instance"
 * when an instance is given.
 */
using System.Data.SqlClient;

namespace ralvaTra.Signum.Server.Data
{
	public class DatabaseServer
	{
		public string ServerName { get; set; }
		public string InstanceName { get; set; }
		public string DisplayName
		{
			get
			{
				if (!string.IsNullOrWhiteSpace(InstanceName))
					return ServerName + "\\" + InstanceName;
				else
					return ServerName;
			}
		}
	}

}
