using System;
using System.Linq;
using System.ServiceModel;
using System.Xml.Linq;
using Customers.Data;
using ralvaTra.Patient;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.Data.License;
using ralvaTra.Patient.Server.Data;
using Toolbox.Utils;

namespace ralvaTra.Patient.Server.Logics.License
{
    /// <summary>
    /// The licence of the local patient server (schema of the local server row, signature parameter).
    /// </summary>
    public class LicenseSchemaLogic : LicenseHelper
    {
        private static LicenseSchemaLogic _instance;

        public static LicenseSchemaLogic GetInstance()
        {
            return _instance ?? RefreshInstance();
        }

        /// <summary>
        /// Reads the licence from the database again.
        /// </summary>
        public static LicenseSchemaLogic RefreshInstance()
        {
            var logic = new LicenseSchemaLogic();
            using (var pdb = new PatientEntities(ConnectionStringHelper.ConnectionString))
            {
                var schema = pdb.Servers.FirstOrDefault(s => s.ServerTypeId == ServerTypes.Local)?.LicenseSchema;
                var signature = pdb.GetParameter(Parameters.LicenseSignature);
                if (string.IsNullOrEmpty(signature))
                    logic.LoadLicense(schema);
                else
                    logic.LoadLicense(schema, signature);
            }
            return _instance = logic;
        }

        /// <summary>
        /// The schema with its system variant set to the product code.
        /// </summary>
        public static string GetUpdatedLicenseSchemaSystemVariant(string schema, string productCode)
        {
            var xml = XDocument.Parse(schema, LoadOptions.PreserveWhitespace);
            var variant = xml.Root.Element("SystemVariant");
            if (variant == null)
                xml.Root.Add(variant = new XElement("SystemVariant"));
            variant.SetAttributeValue("ProductCode", productCode);
            return xml.ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>
        /// The schema with each of the features switched on.
        /// </summary>
        public static string GetUpdatedLicenseSchema(string schema, string[] featureProductCodes)
        {
            var xml = XDocument.Parse(schema, LoadOptions.PreserveWhitespace);
            var features = xml.Root.Element("Features");
            if (features == null)
                xml.Root.Add(features = new XElement("Features"));
            foreach (var code in featureProductCodes)
                features.SetElementValue(code, true);
            return xml.ToString(SaveOptions.DisableFormatting);
        }
    }

    /// <summary>
    /// A connection to the licence service of the Fenmerio sales server, authenticated with this system's licence certificate.
    /// </summary>
    public class LicensePurchaserWrapper : IDisposable
    {
        private readonly ChannelFactory<ILicensePurchase> _factory;
        private readonly ILicensePurchase _channel;

        public LicensePurchaserWrapper()
        {
            var settings = DatabaseSettings.Current;
            bool alternate = settings.UseAlternateLicensePort.GetValueOrDefault();
            var binding = alternate ? LicenseBindings.CreateAlternateBinding(MessageCredentialType.Certificate) : LicenseBindings.CreateBinding(MessageCredentialType.Certificate);
            var address = new EndpointAddress(new Uri(LicenseBindings.CreateLicenseServiceUrl(alternate, settings.FenmerioSalesServerAddress)),
                EndpointIdentity.CreateDnsIdentity(LicenseServerHelper.SalesCertificateIssuer));
            _factory = new ChannelFactory<ILicensePurchase>(binding, address);
            var certificates = LicenseServerHelper.FindFenmerioSalesCertificate();
            if (certificates.Count > 0)
                _factory.Credentials.ClientCertificate.Certificate = certificates[0];
            _channel = _factory.CreateChannel();
        }

        public ProductPriceInCurrencyForCustomerView[] GetSystemVariants() => _channel.GetSystemVariants();

        public ProductPriceInCurrencyForCustomerView[] GetFeatures() => _channel.GetFeatures();

        public string OrderDesktop(string schema) => _channel.OrderDesktop(schema);

        public ActivationReturnMessage ActivateDesktop2(string version) => _channel.ActivateDesktop2(version);

        public void Dispose()
        {
            try
            {
                _factory.Close();
            }
            catch
            {
                _factory.Abort();
            }
        }
    }

    /// <summary>
    /// Has the licence server activate a licence schema.
    /// </summary>
    public abstract class LicenseActivator
    {
        public abstract ActivationReturnMessage Activate(string schema);
    }

    /// <summary>
    /// The time the licence server last confirmed the licence; stored when disposed.
    /// </summary>
    public class LicenseLastUpdatedFromLicenseServer : IDisposable
    {
        private readonly PatientEntities _context;

        public LicenseLastUpdatedFromLicenseServer(PatientEntities context)
        {
            _context = context;
        }

        public DateTime? LastConfirmFromLicenseServer { get; set; }

        public void Dispose()
        {
            if (LastConfirmFromLicenseServer.HasValue)
                _context.SetParameter(Parameters.LastConfirmFromLicenseServer, LastConfirmFromLicenseServer.Value.ToString("o"));
        }
    }
}

namespace ralvaTra.Patient.Desktop.Logics
{
    using ralvaTra.Patient.Server.Logics.License;

    /// <summary>
    /// A desktop licence is activated by the licence server for the order placed from this system (ActivateDesktop2).
    /// </summary>
    public class DesktopLicenseActivator : LicenseActivator
    {
        public override ActivationReturnMessage Activate(string schema)
        {
            using (var purchaser = new LicensePurchaserWrapper())
                return purchaser.ActivateDesktop2(Tools.GetThisProcessVersion());
        }
    }
}
