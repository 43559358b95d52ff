using System.Runtime.Serialization;

namespace ralvaTra.Patient.Data
{
    /// <summary>
    /// Options of IPatientData.SaveExamAs.
    /// </summary>
    [DataContract]
    public class SaveAsInfo
    {
    }
}
