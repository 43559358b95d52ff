using ralvaTra.Localization;

namespace Toolbox.Utils
{
    /// <summary>
    /// Looks up a text of ralvaTra.Localization by resource key in the current UI culture; an
    /// unknown key gives the key itself, so a missing translation still shows something.
    /// </summary>
    public static class StringLoader
    {
        public static string LoadString(string key)
        {
            return Strings.ResourceManager.GetString(key, Strings.Culture) ?? key;
        }
    }
}
