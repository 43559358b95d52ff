/*
 * Maps a file extension to the assembly name and full class name of the reader for that format,
 * returned as a tuple.
 */
using System;

namespace ralvaTra.Signum.Data
{
    public static class FileFormats
    {
        public static Tuple<string, string> GetAssemblyAndClassNameByExtension(string extension)
        {
            // A null or empty extension throws ArgumentNullException, and an unrecognized one
            // throws ArgumentException.
            if (string.IsNullOrEmpty(extension))
            {
                throw new ArgumentNullException();
            }

            // Normalizes input, so "EDF", ".EDF" and "edf" all become ".edf".
            if (!extension.StartsWith("."))
            {
                extension = "." + extension;
            }

            extension = extension.ToLower();

            // This test runs first, so any extension it accepts goes to the Signum reader even if
            // a later branch would also match.
            if (Patient.Data.FixedFileformats.IsFenmerioFENVEZA(extension))
            {
                return new Tuple<string, string>("ralvaTra.Signum.FileFormats.Signum", "ralvaTra.Signum.FileFormats.Signum.SignumDataAccess");
            }

            if (extension == ".edf")
            {
                return new Tuple<string, string>("ralvaTra.Signum.FileFormats.EDF", "ralvaTra.Signum.FileFormats.EDF.EdfDataAccess");
            }

            // ".e" and ".fenveza" share one reader.
            if (extension == ".e" || extension == ".fenveza")
            {
                return new Tuple<string, string>("ralvaTra.Signum.FileFormats.NicOne32", "ralvaTra.Signum.FileFormats.NicOne32.NicOne32DataAccess");
            }

            if (extension == ".erd")
            {
                return new Tuple<string, string>("ralvaTra.Signum.FileFormats.XLTek", "ralvaTra.Signum.FileFormats.XLtek.XLTekDataAccess");
            }

            // BDF shares the EDF assembly but uses its own class.
            if (extension == ".bdf")
            {
                return new Tuple<string, string>("ralvaTra.Signum.FileFormats.EDF", "ralvaTra.Signum.FileFormats.EDF.BDFDataAccess");
            }

            throw new ArgumentException("unrecognized file format");
        }
    }
}
