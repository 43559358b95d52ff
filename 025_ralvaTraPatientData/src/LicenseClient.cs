/*
 * Caches which licensed features are allowed as bit flags in one Features value, filled by asking
 * an IPatientData source about each feature by name. The cache starts at NoFeatures, so Initialize
 * must run before IsAllowed can reflect the source.
 */
using log4net;
using System;


namespace ralvaTra.Patient.Data
{
    public class LicenseClient
    {
        protected Features _allowedFeatures;
        protected IPatientData _source;
        private static readonly ILog _logger = log4net.LogManager.GetLogger(typeof(LicenseClient));
        public LicenseClient(IPatientData data)
        {
            _allowedFeatures = Features.NoFeatures;
            _source = data;
        }
        private LicenseClient() { }
        public virtual bool IsAllowed(Features feature)
        {
            // Every read and every update locks this instance, so a check never sees an Initialize
            // that is only half done.
            lock (this)
            {
                return _allowedFeatures.HasFlag(feature);
            }
        }
        public virtual void Initialize()
        {
            try
            {
                lock (this)
                {
                    // Each feature is set or cleared on its own. If the source throws part-way
                    // through, the features already handled keep their new state and the error is
                    // logged.
                    _UpdateFeatures(Features.Seizure);
                    _UpdateFeatures(Features.Artifact);
                    _UpdateFeatures(Features.ReviewTrends);
                }
            }
            catch (Exception ex)
            {
                _logger.Error("LicenseClienet failed to initialize allowed features. ", ex);
            }
        }


        private void _UpdateFeatures(Features feature)
        {
            // The source is asked using the enum member's name, for example "Seizure".
            bool isAllowed = _source.IsAllowed(feature.ToString());
            _UpdateFeatures(feature, isAllowed);
        }

        /// <summary>
        /// Takes no lock itself; Initialize calls it inside lock(this). Example: with Seizure
        /// allowed and Artifact not, the flags end with Seizure set and Artifact cleared.
        /// </summary>
        protected void _UpdateFeatures(Features feature, bool isAllowed)
        {
            if (isAllowed)
            {
                _allowedFeatures |= feature;
            }
            else
            {
                _allowedFeatures &= ~feature;
            }
        }
    }
}
