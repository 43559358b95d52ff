/*
 * Picks one brand definition from the Brand app setting and gives every caller that same instance.
 * The factory runs lazily on first access, and the default Lazy mode runs it once even under
 * concurrent first calls.
 */
using ralvaTra.Branding.Brands;
using System;
using System.Configuration;

namespace ralvaTra.Branding
{
    public class BrandHelper
    {

        private static readonly Lazy<IBrandDefinition> _brandDefinition = new Lazy<IBrandDefinition>(_BrandDefinitionFactory);

        private static IBrandDefinition _BrandDefinitionFactory()
        {
            string brandKey = ConfigurationManager.AppSettings["Brand"];

            // Instantiate the active brand definition.
            if (brandKey == "Lifelines")
            {
                return new LifelinesBrandDefinition();
            }
            else
            {
                // Any other value, including a missing key read as null, falls back to Stratus.
                return new StratusBrandDefinition();
            }
        }

        // Allow static calls to the active brand's definition.
        public static IBrandDefinition GetBrand()
        {
            return _brandDefinition.Value;
        }
    }
}
