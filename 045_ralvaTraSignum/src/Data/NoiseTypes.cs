/*
 * Noise kinds. GaussianIndependent is the only member, with value 0.
 */
namespace ralvaTra.Signum.Data
{
    public enum NoiseTypes
    {
        GaussianIndependent
    }
}
