/*
 * Contract for a dialog returning a nullable bool result, with the name read through GetName.
 */
namespace Toolbox.Utils.Interfaces
{
    public interface INewLogService
    {
        #region public methods
        bool? ShowDialog();
        string GetName();
        #endregion
    }
}
