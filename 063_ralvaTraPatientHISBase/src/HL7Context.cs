/*
 * Hands out database contexts for the HL7 data from process-wide static state.
 */
using System.Xml.Serialization;
using ralvaTra.Patient.Data.HL7;

namespace ralvaTra.Patient.HISBase
{
    public class HL7Context
    {
        private static string _connectionString;
        private static MALinkEntities _currentContex;

        /// <summary>
        /// Every access builds a new context and also makes it the current one; the connection
        /// string is read once and cached, and read again only while it is empty.
        /// </summary>
        public static MALinkEntities NewContext
        {
            get
            {
                if (string.IsNullOrEmpty(_connectionString))
                    _connectionString = Server.Data.ConnectionStringHelper.HISConnectionString;
                _currentContex = new MALinkEntities(_connectionString);
                return _currentContex;
            }
        }

        /// <summary>
        /// Returns the context most recently created by NewContext, creating one only when none
        /// exists yet.
        /// </summary>
        public static MALinkEntities CurrentContext
        {
            get
            {
                if (_currentContex == null)
                    return NewContext;
                return _currentContex;
            }
        }
    }
}
