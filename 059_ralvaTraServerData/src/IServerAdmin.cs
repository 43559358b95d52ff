/*
 * Defines a session-bound WCF duplex contract: clients subscribe, unsubscribe or request a
 * restart, and the service pushes console text and offline notices back.
 */
using System.ServiceModel;

namespace ralvaTra.Server.Data
{
    [ServiceContract(SessionMode = SessionMode.Required, CallbackContract = typeof(IServerAdminCallback))]
    public interface IServerAdmin
    {
        [OperationContract]
        void SubscribeToChanges();

        [OperationContract]
        void Unsubscribe();

        [OperationContract]
        void Restart();
    }

    public interface IServerAdminCallback
    {
        /// <summary>
        /// One-way: the service does not wait for a reply or receive faults from the client's
        /// handler.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void AppendToConsole(string message);

        [OperationContract(IsOneWay = true)]
        void ClearConsole();

        [OperationContract(IsOneWay = true)]
        void NotifyServiceOffline();
    }
}
