/*
 * Declares getting hardware stream data either as one string or as a list of strings.
 */
using System.Collections.Generic;

namespace ralvaTra.Patient.Data
{
    public interface IHardwareStream
    {
        string GetHardwareStream(bool simple);
        List<string> GetHardwareStreamArray(bool simple = false);
    }
}
