using System;
using System.Linq;
using System.Text;

namespace Toolbox.Utils.BarCodes
{
    /// <summary>
    /// Code 39 encoder for BarCodeControl. EncodedData lists the elements left to right, bars and
    /// spaces alternating from a bar, 't' for a thin and 'w' for a wide one; characters are
    /// framed by the '*' start/stop character and separated by one thin space.
    /// </summary>
    public class Barcodes
    {
        public enum BarcodeEnum { Code39 }
        public enum YesNoEnum { Yes, No }

        private const string _alphabet = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ-. $/+%";
        private static readonly string[] _patterns =
        {
            "nnnwwnwnn", "wnnwnnnnw", "nnwwnnnnw", "wnwwnnnnn", "nnnwwnnnw", "wnnwwnnnn", "nnwwwnnnn", "nnnwnnwnw", "wnnwnnwnn", "nnwwnnwnn",
            "wnnnnwnnw", "nnwnnwnnw", "wnwnnwnnn", "nnnnwwnnw", "wnnnwwnnn", "nnwnwwnnn", "nnnnnwwnw", "wnnnnwwnn", "nnwnnwwnn", "nnnnwwwnn",
            "wnnnnnnww", "nnwnnnnww", "wnwnnnnwn", "nnnnwnnww", "wnnnwnnwn", "nnwnwnnwn", "nnnnnnwww", "wnnnnnwwn", "nnwnnnwwn", "nnnnwnwwn",
            "wwnnnnnnw", "nwwnnnnnw", "wwwnnnnnn", "nwnnwnnnw", "wwnnwnnnn", "nwwnwnnnn", "nwnnnnwnw", "wwnnnnwnn", "nwwnnnwnn", "nwnwnwnnn",
            "nwnwnnnwn", "nwnnnwnwn", "nnnwnwnwn",
        };
        private const string _startStop = "nwnnwnwnn";

        public BarcodeEnum BarcodeType { get; set; }
        public string Data { get; set; }
        /// <summary>Whether the modulo-43 check character is appended.</summary>
        public YesNoEnum CheckDigit { get; set; }
        public string EncodedData { get; private set; }
        public string HumanText { get; private set; }

        /// <summary>
        /// Encodes Data (upper-cased); a character outside the Code 39 set throws.
        /// </summary>
        public void encode()
        {
            string data = (Data ?? string.Empty).ToUpperInvariant();
            int[] values = data.Select(c =>
            {
                int value = _alphabet.IndexOf(c);
                if (value < 0)
                    throw new ArgumentException("Character '" + c + "' cannot be encoded in Code 39.");
                return value;
            }).ToArray();

            if (CheckDigit == YesNoEnum.Yes)
            {
                data += _alphabet[values.Sum() % 43];
                values = values.Concat(new[] { values.Sum() % 43 }).ToArray();
            }

            var patterns = new[] { _startStop }.Concat(values.Select(v => _patterns[v])).Concat(new[] { _startStop });
            EncodedData = string.Join("t", patterns).Replace('n', 't');
            HumanText = "*" + data + "*";
        }
    }
}
