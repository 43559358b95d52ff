/*
 * WCF service contract with two registration operations that take registration info and return raw
 * bytes, plus a Ping, distributor and customer lookups, site add-or-update, and get-or-create of a
 * customer id by name. None sets IsOneWay, so every call, Ping included, waits for a reply.
 */
using System;
using System.ServiceModel;

namespace Customers.Data
{
    [ServiceContract]
    public interface IServerInitialize
    {
        [OperationContract]
        byte[] RegisterServer3(ServerRegistrationInfo3 registration);
        
        [OperationContract]
        byte[] RegisterServer(ServerRegistrationInfo registration);

        [OperationContract]
        void Ping();

        [OperationContract]
        DistributorInfo GetDistributor();

        [OperationContract]
        CustomerInfo[] GetCustomers();

        [OperationContract]
        void AddOrUpdateSite(SiteInfo site);

        [OperationContract]
        Guid GetOrCreateCustomer(string customerName);

        [OperationContract]
        CustomerInfo GetCustomerForSystem(string systemThumbprint);
    }
}
