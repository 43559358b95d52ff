/*
 * Numbers the artifact classes: 0 to 3 are consecutive, and Hz50 stands apart at 10.
 */
using ralvaTra.Signum.Data.Packets;
using ralvaTra.Signum.Data;


using System.Runtime.CompilerServices;

namespace ralvaTra.Signum.Server.Processors
{
    public enum ArtifactClasses
    {
        FENVEZA = 0,
        LeadMovement = 1,
        ECG = 2,
        Transient = 3,
        Hz50 = 10,
    }
}
