/*
 * Focuses the TextBox named "Text" inside an AutoCompleteBox's template; when no such TextBox
 * exists, nothing happens.
 */
using System.Windows.Controls;

namespace ralvaTra.Signum.Controls
{
    public static class AutoCompleteBoxHelper
    {
        public static void TryFocusTextBox(this AutoCompleteBox grid)
        {
            if (grid.Template.FindName("Text",
                grid) is TextBox box)
            {
                box.Focus();
            }
        }
    }
}
