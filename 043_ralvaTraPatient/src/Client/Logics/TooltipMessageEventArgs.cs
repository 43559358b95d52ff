/*
 * Event data that carries one message string to a handler; the string is set once in the
 * constructor and exposed read-only.
 */
using System;

namespace ralvaTra.Patient.Client.Logics
{
    public class TooltipMessageEventArgs : EventArgs
    {
        #region Public Properties, Indexers

        public string Message { get; private set; }

        #endregion //Public Properties, Indexers


        #region Constructors

        public TooltipMessageEventArgs(string message)
        {
            this.Message = message;
        }

        #endregion //Constructors
    }
}
