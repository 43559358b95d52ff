/*
 * Code-behind for the toolbar control; it only loads its XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls.Primitives;

namespace ralvaTra.Acquire.Controls
{
    public partial class FENVEZAToolbar
    {
        public FENVEZAToolbar()
        {
            InitializeComponent();
        }
    }
}
