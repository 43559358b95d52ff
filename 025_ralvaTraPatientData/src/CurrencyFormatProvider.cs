/*
 * Maps a currency id to the culture used for formatting: 0 gives en-US, 1 gives en-GB and 2 gives
 * de-DE. Each call builds a new CultureInfo, and any other id throws ArgumentOutOfRangeException.
 */
using System;

namespace ralvaTra.Patient.Data
{
    public static class CurrencyFormatProvider
    {
        public static IFormatProvider GetFormatProvider(int currencyId)
        {
            switch (currencyId)
            {
                case 0:
                    return new System.Globalization.CultureInfo("en-US");
                case 1:
                    return new System.Globalization.CultureInfo("en-GB");
                case 2:
                    return new System.Globalization.CultureInfo("de-DE");
            }

            throw new ArgumentOutOfRangeException("currencyId");
        }
    }
}
