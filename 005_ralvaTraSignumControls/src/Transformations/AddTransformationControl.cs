/*
 * Code-behind for the AddTransformationControl XAML view; the constructor only loads the markup
 * through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace ralvaTra.Signum.Controls.Transformations
{
    /// <summary>
    /// Interaction logic for AddTransformationControl.xaml
    /// </summary>
    public partial class AddTransformationControl 
    {
        public AddTransformationControl()
        {
            InitializeComponent();
        }
    }
}
