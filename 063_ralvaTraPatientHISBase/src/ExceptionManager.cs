/*
 * Persists exceptions as ErrorLog rows through a fresh HL7 context, and hands known message errors
 * on to DataHelper.
 */
using System;
using ralvaTra.Patient.Data.HL7;

namespace ralvaTra.Patient.HISBase
{
    public class ExceptionManager
    {
        /// <summary>
        /// Each call opens a new context and saves at once, so a failure while saving propagates to
        /// the caller, which is usually a catch block. The type test fails only for a null context,
        /// and then the exception is rethrown.
        /// </summary>
        public static void StoreException(Exception exp)
        {
            var alContext = HL7Context.NewContext;
            if (alContext is MALinkEntities)
            {
                var entries = new ralvaTra.Patient.Data.HL7.ErrorLog();
                entries.DateTime = DateTime.Now;
                entries.ErrorDescription = _GetExceptionString(exp);
                if (exp.StackTrace != null)
                    entries.StackTrace = exp.StackTrace;
                alContext.ErrorLogs.AddObject(entries);
                alContext.SaveChanges();
            }
            else
                throw exp;
        }

        /// <summary>
        /// Only one level of nesting is read: an inner exception's message replaces the outer one,
        /// and a null exception gives an empty string.
        /// </summary>
        private static string _GetExceptionString(Exception exp)
        {
            if (exp != null)
            {
                if (exp.InnerException != null)
                    return exp.InnerException.Message;
                else
                    return exp.Message;
            }
            else
                return "";
        }

        public static void AddKnowMessageError(Enumerates.MessageErrorType etype, string messageControlId, bool outMessage)
        {
            var dataHelper = new DataHelper();
            dataHelper.AddKnowMessageError(etype, messageControlId, outMessage);
        }
    }
}
