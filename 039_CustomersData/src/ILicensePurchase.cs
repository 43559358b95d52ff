/*
 * WCF service contract listing the operations a client can call for license activation and status,
 * product and price lists, orders, unit charging and cloud archive accounts. Each
 * OperationContract method is exposed under its own method name, so numbered variants such as
 * ActivateDesktop2, GetLicenseStatus3 and ChargeUnits2 are separate operations next to
 * ActivateDesktop, GetLicenseStatus and ChargeUnits. Renaming any method changes the contract that
 * clients bind to. Every parameter and return type must be serializable by WCF.
 */
using System;
using System.ServiceModel;

namespace Customers.Data
{
    [ServiceContract]
    public interface ILicensePurchase
    {
        [OperationContract]
        void Test();

        [OperationContract]
        ActivationReturnMessage Activate(string schema, string hs);

        [OperationContract]
        string OrderDesktop(string schema);

        [OperationContract]
        ActivationReturnMessage ActivateDesktop();

        [OperationContract]
        ActivationReturnMessage ActivateDesktop2(string version);

        [OperationContract]
        string UpdateLicense(string schema, string hs, string userName);

        [OperationContract]
        ProductPriceInCurrencyForCustomerView[] GetFeatures();

        [OperationContract]
        ProductPriceInCurrencyForCustomerView[] GetMonthlyUnitPackages();

        [OperationContract]
        ProductPriceInCurrencyForCustomerView[] GetSystemVariants();

        [OperationContract]
        ProductPriceInCurrencyForCustomerView[] GetServerSystemVariants();

        [OperationContract]
        ProductPriceInCurrencyForCustomerView2[] GetServerSystemVariants2();

        [OperationContract]
        Product GetProduct(string productCode);

        [OperationContract]
        Product[] GetProducts(string[] productCodes);

        [OperationContract]
        OrderView[] GetMyOrders();

        [OperationContract]
        ProductToOrder[] GetProductsForOrder(int orderNo);

        [OperationContract]
        Tuple<int, int> GetCurrentLicenseStatus();

        [OperationContract]
        LicenseStatus GetLicenseStatus();

        [OperationContract]
        LicenseStatus GetLicenseStatus3(string softwareVersion);

        [OperationContract]
        int GetNextMonthLicenseCapacity();

        [OperationContract]
        Tariff GetTariff();

        /// <summary>
        /// Void operations like this one are still request-reply because IsOneWay is left false.
        /// The caller waits for completion and receives any service fault.
        /// </summary>
        [OperationContract]
        void ChargeUnits(int unitsToCharge, string user);

        [OperationContract]
        void ChargeUnits2(ChargeUnitsInfo info);

        [OperationContract]
        CloudArchiveInfo OpenCloudArchiveAccount(string region);

        [OperationContract]
        CloudArchiveInfo3 OpenCloudArchiveAccount3(CloudArchiveCreateInfo3 createInfo);

        /// <summary>
        /// Takes its charge data as a raw byte array rather than a typed contract. The contract
        /// itself fixes no layout for those bytes.
        /// </summary>
        [OperationContract]
        void ChargeUnits3compr(byte[] chargeInfo);

        [OperationContract]
        void ChargeForStorage(Guid operation, SiteStorageInfo[] siteSizes);
    }
}
