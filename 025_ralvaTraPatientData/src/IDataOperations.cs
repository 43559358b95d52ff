/*
 * Declares one operation, deleting an exam identified by its Guid.
 */
using System;

namespace ralvaTra.Patient.Data
{
    public interface IDataOperations
    {
        void DeleteExam(Guid examId);
    }
}
