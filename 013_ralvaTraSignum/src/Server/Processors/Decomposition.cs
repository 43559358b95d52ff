/*
 * Declares visualization modes, with None at zero, and two filter types.
 */
using ralvaTra.Signum.Data.Packets;


namespace ralvaTra.Signum.Server.Processors
{
    public enum HRVisualization
    {
        None = 0,
        HR,
        RR,
    }

    public enum FilterType
    {
        Butterworth = 0,
        ChebyshevII = 1,
    }
}
