/*
 * Declares Initialize, which loads an object from a settings info and optional extra arguments.
 */
using ralvaTra.Signum.Data;

namespace ralvaTra.Signum.Config.Data
{
    public interface IConvertToCfg
    {
        void Initialize(ISettingsInfo info, params object[] extraInfo);
    }
}
