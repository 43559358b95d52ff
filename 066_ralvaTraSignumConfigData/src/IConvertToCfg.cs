/*
 * Contract for types set up from an ISettingsInfo plus optional extra arguments.
 */
using ralvaTra.Signum.Data;

namespace ralvaTra.Signum.Config.Data
{
    public interface IConvertToCfg
    {                   
        void Initialize(ISettingsInfo info, params object[] extraInfo);
    }
}
