/*
 * Declares ConvertToInfo, which turns a configuration object into its settings info.
 */
namespace ralvaTra.Signum.Data
{
    public interface ICfgBase
    {
        ISettingsInfo ConvertToInfo();
    }
}
