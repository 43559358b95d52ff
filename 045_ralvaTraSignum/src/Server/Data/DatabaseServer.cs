using log4net;
using log4net.Config;
using System.ComponentModel;

namespace ralvaTra.Signum.Server.Data
{
    /// <summary>
    /// Database server control
    /// </summary>
    public class DatabaseServer
    { 
        /// <summary>
        /// The SQLServer or - if necessary -> SQLServer\Instance or IP address
        /// </summary>
        public string ServerName { get; set; }

        /// <summary>
        /// The name of the instance, blank or string.empty for an unnamed server
        /// </summary>
        public string InstanceName { get; set; }

        /// <summary>
        /// The value shown on a user interface
        /// </summary>
        public string DisplayName
        {
            get
            {
                // A whitespace-only instance name counts as none, giving just the server name;
                // otherwise the result is server\instance.
                if (!string.IsNullOrWhiteSpace(InstanceName))
                    return this.ServerName + "\\" + InstanceName;
                else
                    return this.ServerName;
            }
        }
    }
}
