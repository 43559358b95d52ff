using System.ServiceModel;
using System.Threading.Tasks;
using ralvaTra.Patient.Extensions;

namespace ralvaTra.Patient.Data
{
    /// <summary>
    /// The server's branding: the client sends the checksums of the banner and icon it holds and
    /// gets back the images that differ (BindingsFactory.CreateCompanyInfoBinding / ...EndpointUri).
    /// </summary>
    [ServiceContract]
    public interface ICompanyInfo
    {
        [OperationContract]
        Task<BrandingInfo> GetBrandingInfoAsync(BrandingInfo clientInfo);
    }
}
