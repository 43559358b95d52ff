/*
 * Orders strings of the form "<label> <n.n.n>" by the numeric parts of their second
 * space-separated token, so "V 3.10.0" sorts after "V 3.9.1" because 10 > 9.
 */
using System.Collections.Generic;

namespace ralvaTra.Patient.Data
{
    public class DatabaseVersionSort : IComparer<string>
    {
        #region IComparer<string> Members

        public int Compare(string x, string y) {
            try {
                var xParts = x.Split(' ');
                var yParts = y.Split(' ');

                var xNumbers = xParts[1].Split('.');
                var yNumbers = yParts[1].Split('.');

                for (int i = 0; i < xNumbers.Length; i++) {
                    if (int.Parse(xNumbers[i]) > int.Parse(yNumbers[i]))
                        return 1;
                    if (int.Parse(xNumbers[i]) < int.Parse(yNumbers[i]))
                        return -1;
                }
            }
            catch {
            }
            // All of these end here as 0, meaning equal: all parts equal, a missing second token,
            // y having fewer numbers than x, or a part that does not parse.
            return 0;
        }

        #endregion
    }
}
