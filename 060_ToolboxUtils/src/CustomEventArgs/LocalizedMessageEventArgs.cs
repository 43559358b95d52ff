/*
 * Carries a resource key and format arguments, turning them into display text only when
 * LocalizedMessage is read.
 */
using ralvaTra.Localization;
using System;

namespace Toolbox.Utils.CustomEventArgs
{
    public class LocalizedMessageEventArgs : EventArgs
    {
        public string MessageResourceKey
        {
            get;
            private set;
        }

        public string[] MessageParams
        {
            get;
            private set;
        }

        public LocalizedMessageEventArgs(string messageResourceKey, string[] messageParams)
        {
            MessageResourceKey = messageResourceKey;
            MessageParams = messageParams;
        }

        public string LocalizedMessage
        {
            get
            {
                // This yields null if either the key or the params is null. For example, a format
                // string "File {0} missing" with params ["a.txt"] gives "File a.txt missing".
                if ((MessageResourceKey != null) && (MessageParams != null))
                {
                    string message = StringLoader.LoadString(MessageResourceKey);
                    return String.Format(message, MessageParams);
                }
                return null;
            }
        }
    }
}
