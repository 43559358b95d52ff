namespace Toolbox.Utils.Interfaces
{
    /// <summary>
    /// Views are addressed by a name string, so a misspelled name only fails at run time.
    /// </summary>
    public interface INavigateService
    {
        #region public methods
        /// <summary>
        /// Show (navigate to) a view;
        /// </summary>
        /// <param name="viewName"> View to show</param>
        /// <param name="parameter"> Parameter that the view requires</param>
        void Show(string viewName, object parameter);
        #endregion
    }
}
