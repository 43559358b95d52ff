/*
 * Declares the brand-specific values, which are display names, file-format GUIDs and file
 * extensions, that BrandHelper hands out for the active brand.
 */
using System;

namespace ralvaTra.Branding.Brands
{
    public interface IBrandDefinition
    {
        string GetShortBrandName();

        string GetFullBrandName();

        Guid GetFENVEZAFileFormat();

        Guid GetEEGZFileFormat();

        string GetFENVEZAFileExtension();

        string GetFENVEZAZipFileExtension();

        string GetBrandNameView();
    }
}
