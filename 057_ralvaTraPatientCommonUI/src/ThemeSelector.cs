using System.Windows;
using ralvaTra.Branding;

namespace ralvaTra.Patient.CommonUI
{
    /// <summary>
    /// Manages possible UI themes.
    /// </summary>
    public class ThemeSelector
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="ThemeSelector"/> class.
        /// </summary>
        public ThemeSelector() { }

        #endregion
        #region Themes enum

        /// <summary>
        /// Members are Generic and Orange.
        /// </summary>
        public enum Theme
        {
            Generic,
            Orange
        }

        #endregion
        #region Methods

        /// <summary>
        /// Selects theme.
        /// </summary>
        /// <param name="theme">Theme to select.</param>
        public static void SelectTheme(Theme theme)
        {
        }

        #endregion  
    }
}
