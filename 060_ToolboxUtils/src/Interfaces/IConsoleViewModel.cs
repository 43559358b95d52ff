/*
 * Contract for a view model whose console text can be read, replaced and cleared.
 */
namespace Toolbox.Utils.Interfaces
{
    public interface IConsoleViewModel
    {
        #region public properties
        string ConsoleText { get; set; }
        #endregion

        #region public methods
        void ClearConsole();
        #endregion
    }
}
