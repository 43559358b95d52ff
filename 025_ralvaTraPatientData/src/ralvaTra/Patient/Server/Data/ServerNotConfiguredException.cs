/*
 * Marker exception derived from NullReferenceException, so handlers for that base type also catch
 * it.
 */
using System;

namespace ralvaTra.Patient.Server.Data
{
    public class ServerNotConfiguredException : NullReferenceException
    {
    }
}
