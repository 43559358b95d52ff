using ralvaTra.Localization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace ralvaTra.Signum.Data
{
    public static class NamingHelper
    {
        private static Regex _copyOfRegex = new Regex(@"(?<name>(\w|\s|-|\.|\/)*)(\((?<postfix>[0-9]+)\))?", RegexOptions.Compiled);
        /// <summary>
        /// Prefixes the localized copy text once. When the name already starts with it, every
        /// occurrence is removed before the prefix is added again, so repeated copies do not stack
        /// the prefix.
        /// </summary>
        /// <summary>
        /// The name of the property the expression reads, e.g. p => p.Name gives "Name".
        /// </summary>
        public static string GetNameOfProperty<T>(System.Linq.Expressions.Expression<Func<T, object>> property)
        {
            var body = property.Body as System.Linq.Expressions.UnaryExpression;
            var member = (body != null ? body.Operand : property.Body) as System.Linq.Expressions.MemberExpression;
            return member.Member.Name;
        }

        public static string CreateCopyOfName(string name)
        {
            string copyOfText = Strings.CopyOfString;
            string nameString = string.Empty;
            // Create a copy of the selected item.
            if (!name.StartsWith(copyOfText, StringComparison.OrdinalIgnoreCase))
            {
                nameString = copyOfText + name;
            }
            else
            {
                nameString = copyOfText + name.Replace(copyOfText, "");
            }
            return nameString;
        }

        /// <summary>
        /// Appends " (n)" until the name is unique, ignoring case. For example, "FENVEZA" with "FENVEZA"
        /// and "FENVEZA (1)" existing gives "FENVEZA (2)". A maxLength of zero or less means no limit.
        /// </summary>
        public static string CreateUniqueName(
            string name,
            IEnumerable<string> existing,
            int maxLength = 0)
        {
            // The name group takes word characters, spaces, '-', '.' and '/', and an optional
            // trailing "(digits)" is captured as postfix. Any other character ends the match
            // early.
            Match m = _copyOfRegex.Match(name);
            string basename = m.Groups["name"].Value.Trim();
            // -1 marks a name that has no numeric suffix.
            int postnr = int.Parse(m.Groups["postfix"].Success ? m.Groups["postfix"].Value : "-1");
            // The name is only changed when an exact match exists, so a unique name is returned
            // unchanged apart from its suffix formatting.
            int cnt = existing.Count(n => n.Equals(name, StringComparison.OrdinalIgnoreCase));
            string postfix = string.Empty;
            if (cnt > 0)
            {
                if (postnr >= 0)
                {
                    do
                    {
                        postfix = string.Format(" ({0})", ++postnr);
                        if ((maxLength > 0) && (basename.Length + postfix.Length > maxLength))
                        {
                            basename = basename.Substring(0, maxLength - postfix.Length);
                        }
                    } while (existing.Count(n => n.Equals(basename + postfix, StringComparison.OrdinalIgnoreCase)) > 0);
                }
                else
                {
                    int i = 1;
                    do
                    {
                        postfix = string.Format(" ({0})", i++);
                        if ((maxLength > 0) && (basename.Length + postfix.Length > maxLength))
                        {
                            // Here truncation starts from the original name, not the stripped base
                            // name.
                            basename = name.Substring(0, maxLength - postfix.Length);
                        }
                    } while (existing.Count(n => n.Equals(basename + postfix, StringComparison.OrdinalIgnoreCase)) > 0);
                }
                return basename + postfix;
            }
            if (postnr < 0)
            {
                postfix = string.Empty;
            }
            else
            {
                postfix = string.Format(" ({0})", postnr);
            }
            if ((maxLength > 0) && (basename.Length + postfix.Length > maxLength))
            {
                basename = name.Substring(0, maxLength - postfix.Length);
            }
            return basename + postfix;
        }
    }
}
