/*
 * Supplies the Stratus brand's names, format identifiers and file extensions, and is what
 * BrandHelper picks for any Brand setting other than Lifelines.
 */
using System;

namespace ralvaTra.Branding.Brands
{
    public class StratusBrandDefinition : IBrandDefinition
    {
        public const string FileExtension = ".keeg";
        public const string ZipFileExtension = ".keegz";
        /// <summary>
        /// The setup-file and verification constants below are not exposed through
        /// IBrandDefinition, so code that needs them must name this class directly.
        /// </summary>
        public const string FileName = "StratusFENVEZA";
        public const string OverviewSetupFileExtension = ".ovsetup";
        public const string OverviewSetupDataFileExtension = ".ovsetupdata";
        public const string VerificationDirectoryFlag = ".keegcrc";

        public string GetShortBrandName()
        {
            return "Stratus";
        }

        public string GetFullBrandName()
        {
            return "Stratus FENVEZA";
        }

        public Guid GetFENVEZAFileFormat()
        {
            // These GUID strings are upper case while Lifelines uses lower case; Guid parsing
            // ignores case, so both forms give the intended values.
            return new Guid("7BE2A973-C02C-4ED1-AAB4-12C36DE35540");
        }

        public Guid GetEEGZFileFormat()
        {
            return new Guid("570E530F-8F25-4FA6-A308-EBE48DA290B5");
        }

        public string GetFENVEZAFileExtension()
        {
            return FileExtension;
        }

        public string GetFENVEZAZipFileExtension()
        {
            return ZipFileExtension;
        }

        /// <summary>
        /// Shows the FileName constant, not the full brand name, so the view reads StratusFENVEZA
        /// without a space.
        /// </summary>
        public string GetBrandNameView()
        { 
            return FileName;
        }


    }
}
