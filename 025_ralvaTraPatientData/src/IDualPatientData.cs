/*
 * Declares a single method, SendTriggerSync, with no arguments and no result.
 */
using ralvaTra.Patient.Extensions;
using System.ServiceModel;

namespace ralvaTra.Patient.Data
{
    public interface IDualPatientData
    {
        void SendTriggerSync();
    }
    
}
