/*
 * License client whose own features come from a LicenseInfo passed in, not from initialization.
 * Some features are decided by the server license it wraps.
 */
using ralvaTra.Patient.Data;

namespace ralvaTra.Signum.Data
{
    public class ReviewLicenseClient :LicenseClient
    {
        private LicenseClient _serverLicense;
        public ReviewLicenseClient(LicenseClient serverLicense) : base(null)
        {
            _serverLicense = serverLicense;
        }

        /// <summary>
        /// Does nothing, so the only source of local features is SetLicenseInfo.
        /// </summary>
        public override void Initialize()
        {
            //Do nothing
        }

        /// <summary>
        /// Only adds flags and never clears them, so calling it again cannot take a feature away. A
        /// null info is ignored.
        /// </summary>
        public void SetLicenseInfo(LicenseInfo licenseInfo)
        {

            if(licenseInfo == null)
            {
                return;
            }

            if (licenseInfo.HasTrendLicense)
            {
                _allowedFeatures |= Features.Trend;
            }

            if (licenseInfo.HasSleepLicense)
            {
                _allowedFeatures |= Features.Sleep;
            }

            if (licenseInfo.HasBSNLicense)
            {
                _allowedFeatures |= Features.BSN;
            }

        }

        public override bool IsAllowed(Features feature)
        {
            if (feature == Features.Trend)
            {
                // Trend is allowed if it was granted locally or if the server allows Montage.
                return _allowedFeatures.HasFlag(feature) || _serverLicense.IsAllowed(Features.Montage);
            }

            if (feature == Features.ReviewBSN || feature == Features.EventRecorder)
            {
                // ReviewBSN and EventRecorder depend only on the server license. Every other
                // feature uses only the local flags.
                return _serverLicense.IsAllowed(feature);
            }
            return _allowedFeatures.HasFlag(feature);
        }
    }
}
