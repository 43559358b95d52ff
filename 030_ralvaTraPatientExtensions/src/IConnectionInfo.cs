/*
 * Describes a connection through read-only members: an identifier, a name and two flags.
 */
using System;

namespace ralvaTra.Patient.Extensions
{
    public interface IConnectionInfo
    {
        Guid ConnectionId { get; }
        String ConnectionName { get; }
        Boolean Domain { get; }
        Boolean AutoLogin { get; }

    }
}
