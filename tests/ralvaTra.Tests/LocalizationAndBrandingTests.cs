/*
 * Checks that Strings resolves texts from the neutral resources, and that the brand read by
 * BrandHelper reports its two file extensions.
 */
using System.Globalization;
using ralvaTra.Branding;
using ralvaTra.Localization;
using Xunit;

namespace ralvaTra.Tests
{
    public class LocalizationAndBrandingTests
    {
        [Fact]
        public void StringsLookUpTheirTextsFromTheNeutralResources()
        {
            // Strings.Culture is static, so the invariant culture stays set for any test that runs
            // later.
            Strings.Culture = CultureInfo.InvariantCulture;
            Assert.Equal("15 Minutes", Strings._15MinutesString);
            Assert.Equal("Do not remove card", Strings.DoNotRemoveCardString);
        }

        [Fact]
        public void BrandComesFromTheBrandAppSettingAndGivesItsExtensions()
        {
            var brand = BrandHelper.GetBrand();
            Assert.Equal(".ieeg", brand.GetFENVEZAFileExtension());
            Assert.Equal(".ieegz", brand.GetFENVEZAZipFileExtension());
        }
    }
}
