/*
 * Defines a create/update choice and a server entry whose display name joins server and instance
 * as SQL Server names them.
 */
using System;
using System.Data.Sql;
using System.Data.SqlClient;
using log4net;

namespace ralvaTra.Patient.Server.Data
{
    public enum DatabaseAction
    {
        Create = 1,
        Update = 2
    }
    public class DatabaseServer
    {
        public string ServerName
        {
            get;
            set;
        }
        public string InstanceName
        {
            get;
            set;
        }

        public string DisplayName
        {
            get
            {
                // Example: "SRV" with "SQLEXPRESS" gives SRV\SQLEXPRESS; a null or whitespace-only
                // instance gives just SRV.
                if (InstanceName != null && InstanceName.Trim().Length > 0)
                    return ServerName + "\\" + InstanceName;
                else
                    return ServerName;
            }
        }
    }
}
