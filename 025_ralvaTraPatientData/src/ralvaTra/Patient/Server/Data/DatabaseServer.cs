using System;

namespace ralvaTra.Patient.Server.Data
{
    /// <summary>
    /// One SQL Server entry, shown as "server\instance" when an instance is named.
    /// </summary>
    public class DatabaseServer
    {
        public String ServerName { get; set; }
        public String InstanceName { get; set; }

        public String DisplayName
        {
            get
            {
                // A null or whitespace-only InstanceName counts as no instance. For
                // example, "db1" and "SQLEXPRESS" give "db1\SQLEXPRESS".
                if (InstanceName != null && InstanceName.Trim().Length > 0)
                    return ServerName + "\\" + InstanceName;
                return ServerName;
            }
        }
    }
}
