using System;
using System.Linq;
using ralvaTra.Branding.Brands;

namespace ralvaTra.Patient.Data
{
    /// <summary>
    /// File formats the programs know by id (rows of the FileFormat table) or by extension. The
    /// own FENVEZA formats are those of the brands.
    /// </summary>
    public static class FixedFileformats
    {
        // Ids of formats seeded into the FileFormat table; they must match the installed rows.
        public static readonly Guid EDF = new Guid("df549411-86d8-4383-bfb7-5585552ac8cb");
        public static readonly Guid BDF = new Guid("0f41bf47-abce-4fb3-8b8b-360fe72370ad");
        public static readonly Guid NihonKohden = new Guid("c7f7fd0d-b6f1-4be1-88c4-e02af00e1fe8");
        public static readonly Guid XLTek = new Guid("7cf574f3-4a36-4a5f-a2ac-11014b59988b");

        /// <summary>
        /// Not a table row: the export option that keeps the exam in its current format.
        /// </summary>
        public static readonly Guid KeepCurrentFileFormat = new Guid("c0963e23-0113-452c-8240-ed87c886635d");

        /// <summary>
        /// The .keeg format.
        /// </summary>
        public static readonly Guid kFENVEZA = new StratusBrandDefinition().GetFENVEZAFileFormat();

        public static readonly string[] FenmerioFENVEZAFormats = { StratusBrandDefinition.FileExtension, LifelinesBrandDefinition.FileExtension };
        public static readonly string[] FenmerioFENVEZAZipFormats = { StratusBrandDefinition.ZipFileExtension, LifelinesBrandDefinition.ZipFileExtension };

        static readonly Guid[] _fenvezaIds = { new StratusBrandDefinition().GetFENVEZAFileFormat(), new LifelinesBrandDefinition().GetFENVEZAFileFormat() };
        static readonly Guid[] _fenvezaZipIds = { new StratusBrandDefinition().GetEEGZFileFormat(), new LifelinesBrandDefinition().GetEEGZFileFormat() };

        public static bool IsFenmerioFENVEZA(this string extension)
        {
            return FenmerioFENVEZAFormats.Contains(extension, StringComparer.OrdinalIgnoreCase);
        }

        public static bool IsFenmerioFENVEZA(Guid fileFormatId)
        {
            return _fenvezaIds.Contains(fileFormatId);
        }

        public static bool IsFenmerioFENVEZAZip(string extension)
        {
            return FenmerioFENVEZAZipFormats.Contains(extension, StringComparer.OrdinalIgnoreCase);
        }

        public static bool IsFenmerioFENVEZAZip(Guid fileFormatId)
        {
            return _fenvezaZipIds.Contains(fileFormatId);
        }
    }
}
