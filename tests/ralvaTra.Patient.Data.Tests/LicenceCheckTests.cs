/*
 * Checks that licence features stay off unless the licence text carries a signature that verifies:
 * a missing signature, signatures not made with the product key, and a refresh with arbitrary
 * bytes all leave features disallowed.
 */
using System;
using System.Collections.Generic;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.Data.License;
using Xunit;

namespace ralvaTra.Patient.Data.Tests
{
    public class LicenceCheckTests
    {
        private const string Schema = "<License><Features><Trends>true</Trends></Features></License>";

        // Fixed fingerprints, so the check does not depend on this machine's hardware.
        private class FixedHardware : IHardwareStream
        {
            /// <summary>
            /// Both methods return the same single fingerprint, so verification never depends on
            /// the real network adapters.
            /// </summary>
            public string GetHardwareStream(bool simple) { return "00-11-22-33-44-55"; }
            public List<string> GetHardwareStreamArray(bool simple = false) { return new List<string> { GetHardwareStream(simple) }; }
        }

        [Fact]
        public void LicenceWithoutSignatureLoadsNoFeature()
        {
            var helper = new LicenseHelper();

            helper.LoadLicense(Schema, null);

            Assert.False(helper.IsAllowed("Trends"));
            // License is asked as well as Trends, so a name outside Features is refused too.
            Assert.False(helper.IsAllowed("License"));
        }

        [Fact]
        public void SignatureThatWasNotMadeWithTheProductKeyIsRefused()
        {
            var notSigned = Convert.ToBase64String(new byte[128]);

            Assert.False(new VerifySign(new FixedHardware()).CheckTextStringSignature(Schema, notSigned, true));
            Assert.False(new VerifySign(new FixedHardware()).CheckTextSignature(Schema, new byte[0], false));
        }

        [Fact]
        public void RefreshWithAnUnsignedSchemaKeepsTheFeaturesOff()
        {
            var helper = new LicenseHelper();

            helper.RefreshSchema(Schema, Convert.ToBase64String(new byte[] { 1, 2, 3 }));

            // After the refused refresh the helper holds no schema at all, not the unsigned text.
            Assert.Null(helper.Schema);
            Assert.False(helper.IsAllowed("Trends"));
        }
    }
}
