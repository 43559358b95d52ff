/*
 * Parses an optional Guid string, treating null or empty as no value; any other text that is not a
 * valid Guid makes Guid.Parse throw.
 */
using System;

namespace ReviewAPI.Helpers.Extensions
{
    internal static class StringExtensions
    {
        public static Guid? ToNullableGuid(this string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return null;
            }

            return Guid.Parse(input);
        }
    }
}
