using System;
using System.Net.Mail;

namespace Toolbox.Utils
{
    public static class EmailExtensions
    {
        /// <summary>
        /// True when the text is one plain e-mail address (no display name, no list).
        /// </summary>
        public static bool VerifyEmailAddress(this string address)
        {
            if (string.IsNullOrWhiteSpace(address))
                return false;
            try
            {
                return new MailAddress(address).Address == address.Trim() && address.IndexOf('@') > 0;
            }
            catch (FormatException)
            {
                return false;
            }
        }
    }
}
