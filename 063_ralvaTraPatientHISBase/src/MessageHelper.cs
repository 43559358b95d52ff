/*
 * Static string helpers that join and split HL7 text with the separators in Constants.Splitters,
 * plus header date formatting and short message ids. ConcatSegment and ConcatMessage reverse the
 * splitting of a segment into fields and of a message into segments; ParseMessage uses them to
 * rebuild an edited message.
 */
using System;
using System.Linq;
using System.Net.Sockets;
using ralvaTra.Patient.Data.HL7;

namespace ralvaTra.Patient.HISBase
{
    public class MessageHelper
    {
        public MessageHelper()
        {
        }

        /// <summary>
        /// Wraps the segments between Splitters[0] and Splitters[7] plus Splitters[8], putting
        /// Splitters[1] after each non-empty segment except the last. Example: {"A","","B"} gives
        /// Splitters[0], A, Splitters[1], B, Splitters[7], Splitters[8]; the empty entry adds
        /// nothing.
        /// </summary>
        public static string ConcatMessage(string[] vstr)
        {
            string newstr = Constants.Splitters[0].ToString();

            for (int i = 0; i < vstr.Length; i++)
            {
                newstr += vstr[i];
                if ((i + 1 < vstr.Length && vstr[i].Length > 0))
                    newstr += Constants.Splitters[1].ToString();
            }
            return newstr + Constants.Splitters[7].ToString() + Constants.Splitters[8].ToString();
        }

        public static string ConcatSubMessage(string strA, string strB)
        {
            if (string.IsNullOrEmpty(strA))
                return strB;
            return strA + Constants.Splitters[1].ToString() + strB;
        }

        public static string ConcatSegment(string[] vstr)
        {
            string newstr = "";
            for (int i = 0; i < vstr.Length; i++)
            {
                newstr += vstr[i];
                if ((i + 1 < vstr.Length))
                    newstr += Constants.Splitters[2].ToString();
            }
            return newstr;
        }

        /// <summary>
        /// The format string comes from the HL7DateConvention Misc row, read through a new context
        /// on every call.
        /// </summary>
        public string GetDateTime(DateTime dt)
        {
            string format = HL7Context.NewContext.Miscs.FirstOrDefault(u => u.MiscId == MiscDefines.HL7DateConvention).Value;
            return dt.ToString(format);
        }

        public static string NewMessageId
        {
            // The last nine digits of the current tick count; they repeat every 10^9 ticks (100
            // seconds), and two calls in the same tick return the same id.
            get { string id = DateTime.Now.Ticks.ToString(); return id.Substring(id.Length - 9, 9); }
        }

        public static string TrimmOut(string message, char chartoTrim)
        {
            string[] nm = message.Split(chartoTrim);
            string strWork = "";
            foreach (string term1 in nm)
            {
                strWork += term1;
            }
            return strWork;
        }

        /// <summary>
        /// On any exception, such as null input, the exception is stored and null is returned.
        /// </summary>
        public static string[] Parse(string strToSplitt, char charsplitter, bool removeEmpty)
        {
            try
            {
                char[] charSeparators = new char[] { charsplitter };
                if (removeEmpty)
                    return strToSplitt.Split(charSeparators, StringSplitOptions.RemoveEmptyEntries);
                else
                    return strToSplitt.Split(charSeparators);
            }
            catch (Exception ex)
            {
                ExceptionManager.StoreException(ex);
            }
            return null;
        }

    }
}
