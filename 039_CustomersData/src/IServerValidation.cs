/*
 * WCF contract with one operation that answers whether a thumbprint string is valid.
 */
using System.ServiceModel;

namespace Customers.Data
{
    [ServiceContract]
    public interface IServerValidation
    {
        [OperationContract]
        bool IsThumbprintValid(string thumbprint);
    }
}
