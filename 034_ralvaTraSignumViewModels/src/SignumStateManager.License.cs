using System;
using ralvaTra.Patient.Data;

namespace ralvaTra.Signum.ViewModels
{
    public abstract partial class SignumStateManager
    {
        /// <summary>
        /// Asks the licence client for a feature named as in <see cref="Features"/>; an unknown
        /// name or a missing licence client is not allowed.
        /// </summary>
        public bool IsAllowed(string featureName)
        {
            Features feature;
            return LicenseClient != null
                && Enum.TryParse(featureName, out feature)
                && LicenseClient.IsAllowed(feature);
        }
    }
}
