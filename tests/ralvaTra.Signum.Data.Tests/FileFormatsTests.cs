/*
 * Checks FileFormats' extension lookup: "edf" without a dot and upper-case ".BDF" both resolve,
 * two extensions share one class, and unknown or empty extensions throw.
 */
using System;
using ralvaTra.Signum.Data;
using Xunit;

namespace ralvaTra.Signum.Data.Tests
{
    public class FileFormatsTests
    {
        [Theory]
        [InlineData("edf", "ralvaTra.Signum.FileFormats.EDF.EdfDataAccess")]
        [InlineData(".BDF", "ralvaTra.Signum.FileFormats.EDF.BDFDataAccess")]
        [InlineData(".e", "ralvaTra.Signum.FileFormats.NicOne32.NicOne32DataAccess")]
        [InlineData(".fenveza", "ralvaTra.Signum.FileFormats.NicOne32.NicOne32DataAccess")]
        [InlineData(".erd", "ralvaTra.Signum.FileFormats.XLtek.XLTekDataAccess")]
        public void FileFormatsPicksTheDataAccessClassForEachKnownExtension(string extension, string className)
        {
            // Item2 of the returned tuple is the class name; Item1 is not checked here.
            Assert.Equal(className, FileFormats.GetAssemblyAndClassNameByExtension(extension).Item2);
        }

        [Fact]
        public void AnUnknownExtensionIsRefused()
        {
            Assert.Throws<ArgumentException>(() => FileFormats.GetAssemblyAndClassNameByExtension(".xyz"));
            // Assert.Throws needs the exact type, so an empty extension must raise
            // ArgumentNullException itself rather than plain ArgumentException.
            Assert.Throws<ArgumentNullException>(() => FileFormats.GetAssemblyAndClassNameByExtension(""));
        }
    }
}
