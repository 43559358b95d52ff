/*
 * Code-behind for a settings user control built from its XAML; the constructor only runs
 * InitializeComponent to load the markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace ralvaTra.Signum.Controls.Transformations
{
    /// <summary>
    /// Interaction logic for TransformationControlSettingsSimple2.xaml
    /// </summary>
    public partial class TransformationControlSettingsSimple2 : UserControl
    {
        public TransformationControlSettingsSimple2()
        {
            InitializeComponent();
        }
    }
}
