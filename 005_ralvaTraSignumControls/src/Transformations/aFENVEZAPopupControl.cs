/*
 * Code-behind for the aFENVEZAPopupControl XAML view; the constructor only loads its markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace ralvaTra.Signum.Controls.Transformations
{
    /// <summary>
    /// Interaction logic for aFENVEZAPopupControl.xaml
    /// </summary>
    public partial class aFENVEZAPopupControl
    {
        public aFENVEZAPopupControl()
        {
            InitializeComponent();
        }
    }
}
