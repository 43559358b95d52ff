/*
 * Adds nothing to AntNeuroAmplifier; its empty constructor leaves all inherited behaviour
 * unchanged.
 */
using ralvaTra.Signum.Data.DataConverters;

namespace ralvaTra.Signum.Amplifiers
{
    internal class EE511Amplifier : AntNeuroAmplifier
    {
        #region constructor
        public EE511Amplifier()
        {
        }
        #endregion

    }
}
