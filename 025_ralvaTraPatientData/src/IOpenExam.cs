/*
 * WCF contract, with sessions allowed but not required, to open an exam by id and check liveness.
 */
using System;
using System.ServiceModel;

namespace ralvaTra.Patient.Data
{
    [ServiceContract(SessionMode = SessionMode.Allowed)]
    public interface IOpenExam
    {
        [OperationContract]
        void OpenExam(Guid id, ReaderParameters readerParams);


        [OperationContract]
        bool IsAlive();
    }
}
