/*
 * Adds a constructor that also sets the command timeout.
 */
using System.Data.Objects;
using System.Data.EntityClient;

namespace ralvaTra.Signum.MachineLearning.Data
{
    public partial class MachineLearningEntities
    {
        /// <summary>
        /// Initialize a new MachineLearningEntities object.
        /// </summary>
        public MachineLearningEntities(string connectionString, int timeout) : this(connectionString)
        {
            // Runs after the chained constructor; ObjectContext reads CommandTimeout in seconds.
            CommandTimeout = timeout;
        }
    }
}
