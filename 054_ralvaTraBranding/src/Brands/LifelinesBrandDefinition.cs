/*
 * Supplies the Lifelines brand's names, format identifiers and file extensions; BrandHelper
 * returns it only when the Brand setting equals Lifelines exactly.
 */
using System;

namespace ralvaTra.Branding.Brands
{
    public class LifelinesBrandDefinition : IBrandDefinition
    {
        /// <summary>
        /// Being const, these values are copied into calling assemblies at compile time, so
        /// changing them requires rebuilding those assemblies.
        /// </summary>
        public const string FileExtension = ".ieeg";
        public const string ZipFileExtension = ".ieegz";

        public string GetShortBrandName()
        {
            return "Lifelines";
        }

        public string GetFullBrandName()
        {
            return "Lifelines iFENVEZA";
        }

        public Guid GetFENVEZAFileFormat()
        {
            // A new Guid is parsed from this fixed string on each call.
            return new Guid("ff300abb-505f-4c5a-866c-08867761cdf5");
        }

        public Guid GetEEGZFileFormat()
        {
            return new Guid("ada30837-d9f2-4afc-992a-2d19fcd10bf6");
        }

        public string GetFENVEZAFileExtension()
        {
            return FileExtension;
        }

        public string GetFENVEZAZipFileExtension()
        {
            return ZipFileExtension;
        }

        public string GetBrandNameView()
        { 
            // The view name is the full brand name, space included.
            return this.GetFullBrandName();
        }

    }
}
