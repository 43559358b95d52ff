namespace ralvaTra.Patient.Data
{
	using System;

    /// <summary>
    /// Identifies connection kinds by fixed Guid.
    /// </summary>
    public static class ConnectionTypes
    {
        /// <summary>
        /// The Guid identifying local desktop connections (non-OR connections).
        /// </summary>
        public static Guid DesktopConnectionId
        {
            get { return new Guid("D7EE6646-5A5B-4068-8F81-0211464B142B"); }
        }

        /// <summary>
        /// Returns true if the specified connection is of DesktopConnectionType. 
        /// </summary>
        /// <param name="connectionId">The id of the connection to check</param>
        /// <returns>True if DesktopConnectionType, false otherwise.</returns>
        public static bool IsDesktopConnection(Guid connectionId)
        {
            return connectionId == DesktopConnectionId;
        }

        /// <summary>
        /// Checks if the connection is localy connected.
        /// </summary>
        /// <param name="connection">The connection to check.</param>
        /// <returns>True if localy connected.</returns>
        public static bool IsDesktopConnection(IConnection connection)
        {
            return connection.ConnectionId == DesktopConnectionId;
        }
    }
}
