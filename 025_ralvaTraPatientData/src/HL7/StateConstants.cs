/*
 * Holds HL7 listener and messaging settings as static properties, filled from the Miscs rows of a
 * MALinkEntities context by LoadConstants. LoadConstants must run before the settings are read,
 * and until then they keep type defaults (0, null, false).
 */
using System;
using System.Linq;

namespace ralvaTra.Patient.Data.HL7
{
    public class StateConstants
    {
        #region variables

        public static int ListeningPort { get; set; }

        public static string ListeningAddress { get; set; }

        public static bool UserSR { get; set; }

        public static bool SendResponse { get; set; }

        public static int AckMessageTimeout { get; set; }

        /// <summary>
        /// LoadConstants does not assign this, so it stays 0 unless it is set directly.
        /// </summary>
        public static int WaitingTimeRespond { get; set; }

        public static bool SendQuery { get; set; }

        public static bool DebugMode { get; set; }

        public static string HL7Version { get; set; }

        #endregion

        #region Methods

        public static void LoadConstants(MALinkEntities context)
        {
            // Each looked-up row must exist with parseable text. A missing row makes .Value throw,
            // as does bad input to Boolean.Parse or Int32.Parse, and the properties after it keep
            // their old values.
            SendResponse = Boolean.Parse(context.Miscs.FirstOrDefault(u => u.MiscId == MiscDefines.SendResponse).Value);
            ListeningAddress = context.Miscs.FirstOrDefault(u => u.MiscId == MiscDefines.ListeningAddress).Value;
            ListeningPort = Int32.Parse(context.Miscs.FirstOrDefault(u => u.MiscId == MiscDefines.ListeningPort).Value);
            UserSR = Boolean.Parse(context.Miscs.FirstOrDefault(u => u.MiscId == MiscDefines.UserSR).Value);
            AckMessageTimeout = Int32.Parse(context.Miscs.FirstOrDefault(u => u.MiscId == MiscDefines.AckMessageTimeOut).Value);
            SendQuery = Boolean.Parse(context.Miscs.FirstOrDefault(u => u.MiscId == MiscDefines.SendQuery).Value);
            // SingleOrDefault throws if two rows share the id, whereas the lines above take the
            // first match.
            DebugMode = Boolean.Parse(context.Miscs.SingleOrDefault(u => u.MiscId == MiscDefines.HL7Debugging).Value);
            HL7Version = context.Miscs.SingleOrDefault(u => u.MiscId == MiscDefines.HL7Version).Value;
        }

        #endregion
    }
}
