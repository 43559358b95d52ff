/*
 * Tests how user settings are copied and reverted, how the password policy counts digits and
 * capitals, and that reloading a broken database settings file leaves the file on disk.
 */
using System;
using System.IO;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.Server.Data;
using Xunit;

namespace ralvaTra.Patient.Data.Tests
{
    public class SettingsAndPasswordPolicyTests
    {
        [Fact]
        public void CopyToStoresTheNotchFilterFrequency()
        {
            var configuration = new UserConfiguration();
            configuration.SelectedNotchFilterFrequency = 60;
            var setting = new UserSetting();

            configuration.CopyTo(setting);

            // The integer 60 arrives as the double 60.
            Assert.Equal(60d, setting.NotchFilterFrequency);
        }

        [Fact]
        public void RevertBeforeAnySettingIsLoadedDoesNothing()
        {
            var configuration = new UserConfiguration();

            // Record.Exception returns null when the call throws nothing.
            Assert.Null(Record.Exception(() => configuration.Revert()));
        }

        [Fact]
        public void DigitsApartCountTowardsThePasswordPolicy()
        {
            var policy = new PasswordPolicyParameters { MinimumNumberOfCharacters = 6, MinimumNumberOfNumericalDigits = 2, MinimumNumberOfCapitalLetters = 2 };

            // "A1bcB2d" has 7 characters (at least 6), the separate digits 1 and 2 (2), and the
            // capitals A and B (2), so it meets every minimum.
            Assert.True(policy.IsValid("A1bcB2d"));
        }
    }

    /// <summary>
    /// Tests in the same named collection do not run in parallel with each other, which matters
    /// because this test rewrites a shared settings file.
    /// </summary>
    [Collection("DatabaseSettings")]
    public class DatabaseSettingsReloadTests
    {
        [Fact]
        public void ReloadingAnUnreadableSettingsFileKeepsTheFile()
        {
            var path = Path.Combine(CommonPaths.CommonAppData, "Patient.Server.Config.Settings.xml");
            // Keeps any existing settings file so the finally block can put it back.
            var backup = File.Exists(path) ? File.ReadAllBytes(path) : null;
            try
            {
                // Unclosed elements make this XML unreadable.
                File.WriteAllText(path, "<DatabaseSettings><ServerName>db1");

                Assert.ThrowsAny<Exception>(() => new DatabaseSettings().ReloadSettings());

                Assert.True(File.Exists(path));
            }
            finally
            {
                // Restores the backed-up file, or removes the test file if none existed before.
                if (backup != null)
                    File.WriteAllBytes(path, backup);
                else
                    File.Delete(path);
            }
        }
    }
}
