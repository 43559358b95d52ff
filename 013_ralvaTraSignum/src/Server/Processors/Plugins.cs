/*
 * Numbers two plugin kinds, starting from zero.
 */
namespace ralvaTra.Signum.Server.Processors
{
    public enum Plugins
    {
        EpiSpike = 0,
        NeuroTrend = 1,
    }
}
