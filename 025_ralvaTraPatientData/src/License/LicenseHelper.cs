/*
 * Holds a license as XML text (Schema) with an optional signature and answers feature queries from
 * it. Loading or refreshing checks the signature through VerifySign when one is given. It then
 * copies every boolean child of the Features and Applications elements into _features, which
 * IsAllowed reads. While the license is in evaluation, meaning no signature and an Evaluation
 * element that says so, IsAllowed reads the Features element straight from Schema. The property
 * readers and query methods reparse Schema on every call.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Resources;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Xml.Linq;
using log4net;
using Toolbox.Utils;

namespace ralvaTra.Patient.Data.License
{
    public class LicenseHelper
    {
        #region private

        #region Log4net Logger

        private static ILog _logger = LogManager.GetLogger(typeof (LicenseHelper));

        #endregion

        #region Fields
        /// <summary>
        /// Maps a feature or application name to its allowed flag. Entries are added or overwritten
        /// but never removed, so a later load keeps names that the new schema lacks.
        /// </summary>
        private readonly Dictionary<string, bool> _features = new Dictionary<string, bool>();

        #endregion

        #region Properties

        #endregion

        #region Public Methods

        #endregion

        #region Protected Methods

        #endregion

        #region Private Methods

        #endregion

        #endregion

        #region public

        #region Public Properties

        public string Schema { get; private set; }

        public string Signature { get; private set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Schema and Signature are stored before verification, so they stay set even when the
        /// check fails; _features only changes when it passes. IsDesktop, which the check uses,
        /// reads the Schema stored here.
        /// </summary>
        public void LoadLicense(string schema, string signature)
        {
            Schema = schema;
            Signature = signature;
            _LoadLicenseSchema();
        }

        /// <summary>
        /// Loads without any signature check. Signature becomes null, so IsActivated is false
        /// afterwards and IsEvaluating consults the schema.
        /// </summary>
        public void LoadLicense(string schema)
        {
            Schema = schema;
            Signature = null;
            if (!string.IsNullOrEmpty(Schema))
            {
                _LoadFeatures();
            }
        }

        private void _LoadLicenseSchema()
        {
            try
            {
                var verification = new VerifySign();
                // If either value is null, nothing is loaded and nothing is logged.
                if (Schema != null && Signature != null)
                {
                    if (!verification.CheckTextStringSignature(Schema, Signature, IsDesktop))
                    {
                        _logger.Error("_LoadLicenseSchema - Signature could not be verified.!");
                        return;
                    }
                    _LoadFeatures();
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        private void _LoadFeatures()
        {
            // Set first, so the License entry is true even if the XML below fails to parse.
            _features["License"] = true;
            // resolve each feature element and set a value in _features dictionary
            try
            {

                XDocument xml = XDocument.Parse(Schema, LoadOptions.PreserveWhitespace);

                _LoadFeatures(xml);
                // Applications load after Features, so a name present in both takes its
                // Applications value.
                _LoadApplications(xml);

            }
            catch (Exception ex)
            {
                _logger.Error("Error loading license features", ex);
            }

        }

        private void _LoadFeatures(XDocument xml)
        {
            XElement featuresNode = xml.Root.Element("Features");
            if (featuresNode != null)
            {
                foreach (var element in featuresNode.Elements())
                {
                    bool result = false;
                    // Children whose text is not true or false (in any letter case) are skipped,
                    // which leaves any earlier entry for that name intact.
                    if (Boolean.TryParse(element.Value, out result))
                        _features[element.Name.LocalName] = result;
                }
            }
        }

        private void _LoadApplications(XDocument xml)
        {
            XElement appsNode = xml.Root.Element("Applications");
            if (appsNode != null)
            {
                foreach (var element in appsNode.Elements())
                {
                    bool result = false;
                    if (Boolean.TryParse(element.Value, out result))
                        _features[element.Name.LocalName] = result;
                }
            }

        }
        /// <summary>
        /// Stores the result of _GetElementBoolValue. That helper, like the two int readers below,
        /// takes the first descendant with the given name anywhere in the document. It turns any
        /// failure, such as a missing element or attribute or a bad format, into a logged error and
        /// a result of 0 or false.
        /// </summary>
        private void _RetrieveFeature(string feature, XDocument xml)
        {
            bool value = _GetElementBoolValue(feature, xml);
            _features[feature] = value;
        }

        private int _GetElementIntValue(string element, XDocument xml)
        {
            try
            {
                return Convert.ToInt32(xml.Descendants(element).First<XElement>().Value);
            }
            catch (Exception ex)
            {
                _logger.Error("Error getting element value: " + element, ex);
            }
            return 0;
        }

        private int _GetAttributeFromElement(string element, string attribute, XDocument xml)
        {
            try
            {
                return Convert.ToInt32(xml.Descendants(element).First<XElement>().Attribute(attribute).Value);
            }
            catch (Exception ex)
            {
                _logger.Error("Error getting element value: " + element, ex);
            }
            return 0;
        }

        private bool _GetElementBoolValue(string element, XDocument xml)
        {
            try
            {
                return Convert.ToBoolean(xml.Descendants(element).First<XElement>().Value);
            }
            catch (Exception ex)
            {
                _logger.Error("Error getting element value: " + element, ex);
            }
            return false;
        }

        public bool IsAllowed(string feature)
        {
            // Example: after loading a Features element whose Sleep child reads true,
            // IsAllowed("Sleep") is true and IsAllowed("Trends") is false, because an absent name
            // counts as not allowed. In evaluation mode, Applications entries are not consulted.
            return IsEvaluating ? IncludesFeature(feature) : _features.ContainsKey(feature) && _features[feature];
        }

        public void RefreshSchema(string schema, string signature)
        {
            // Unlike LoadLicense, this check always passes false for the desktop argument instead
            // of IsDesktop. Schema and Signature change only after the check succeeds, so a failed
            // check leaves the previous license in place.
            var verification = new VerifySign();
            if (!verification.CheckTextStringSignature(schema, signature, false))
            {
                _logger.Error("RefreshSchema - Signature could not be verified.!");
                return;
            }
            Schema = schema;
            Signature = signature;
            _LoadFeatures();
        }

        public string GetSystemVariantProductCode()
        {
            if (string.IsNullOrEmpty(Schema))
            {
                return null;
            }

            var xml = XDocument.Parse(Schema, LoadOptions.PreserveWhitespace);

            var systemVariant = xml.Root.Element("SystemVariant");

            // The SystemVariant element is expected to carry a ProductCode attribute; reading
            // Value on a missing attribute throws.
            if (systemVariant != null)
                return systemVariant.Attribute(XName.Get("ProductCode")).Value;

            return null;
        }

        public Tuple<string, int> GetMonthlyUnitsPackage()
        {
            // Callers get (null, -1) when there is no schema, no UnitsPackages element, or no
            // child inside it.
            Tuple<string, int> unitsPackage = new Tuple<string, int>(null, -1);

            if (string.IsNullOrEmpty(Schema))
            {
                return unitsPackage;
            }

            var xml = XDocument.Parse(Schema, LoadOptions.PreserveWhitespace);

            var unitsPackages = xml.Root.Element("UnitsPackages");

            if (unitsPackages != null)
            {
                if (unitsPackages.Elements().Count() > 1)
                    throw new InvalidDataException("Invalid schema - it has more than one units packages elements");

                // Example: a single child named Basic with text 500 gives ("Basic", 500). Text
                // that is not an integer makes int.Parse throw FormatException.
                var first = unitsPackages.Elements().FirstOrDefault();

                if (first != null)
                    unitsPackage = new Tuple<string, int>(first.Name.LocalName, int.Parse(first.Value));
            }

            return unitsPackage;
        }

        #endregion

        #region Properties

        /// <summary>
        /// True unless the product code matches Server, ServerNoUnits or HostedServer, ignoring
        /// case. With no schema or no SystemVariant element the code is null and the result is
        /// true. Each comparison reparses Schema.
        /// </summary>
        public bool IsDesktop => !string.Equals(GetSystemVariantProductCode(), "Server", StringComparison.OrdinalIgnoreCase)
                                          && !string.Equals(GetSystemVariantProductCode(), "ServerNoUnits", StringComparison.OrdinalIgnoreCase)
                                          && !string.Equals(GetSystemVariantProductCode(), "HostedServer", StringComparison.OrdinalIgnoreCase);

        public bool IsActivated => !string.IsNullOrWhiteSpace(Signature);

        /// <summary>
        /// False whenever a non-blank signature is present or there is no schema. Otherwise the
        /// IsEvaluating attribute of the Evaluation element decides, and a missing element or
        /// unparsable text gives false.
        /// </summary>
        public bool IsEvaluating
        {
            get
            {
                if (IsActivated)
                    return false;

                if (string.IsNullOrEmpty(Schema))
                    return false;

                XDocument xml = XDocument.Parse(Schema, LoadOptions.PreserveWhitespace);

                var element = xml.Root.Element("Evaluation");
                bool evaluation = false;
                if (element != null)
                    bool.TryParse(element.Attribute(XName.Get("IsEvaluating")).Value, out evaluation);

                return evaluation;
            }
        }

        public TimeSpan TimeSinceInstalled
        {
            get
            {
                var effectiveTime = DateTime.MinValue;
                // A new CertificateLogic searches the certificate store on every read. Without an
                // installed certificate the start time is DateTime.MinValue, so the result spans
                // from year 1 to now.
                var certLogic = new CertificateLogic();
                if (certLogic.IsCertificateInstalled())
                    effectiveTime = certLogic.EffectiveDate();
                return DateTime.Now - effectiveTime;
            }
        }

        #endregion

        /// <summary>
        /// Looks up the child of Features named by productCode and returns its boolean text. A
        /// missing schema, element or child, or an unparsable value, gives false.
        /// </summary>
        public bool IncludesFeature(string productCode)
        {
            if (string.IsNullOrEmpty(Schema))
            {
                return false;
            }

            XDocument xml = XDocument.Parse(Schema, LoadOptions.PreserveWhitespace);

            var featureNode = xml.Root.Element("Features");

            if (featureNode == null)
            {
                return false;
            }

            var element = featureNode.Element(productCode);

            if (element == null)
            {
                return false;
            }

            bool result = false;
            bool.TryParse(element.Value, out result);

            return result;
        }

        #endregion
    }
}
