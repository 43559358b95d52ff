/*
 * Code-behind for a settings user control whose layout lives in XAML; the constructor just calls
 * InitializeComponent to build it.
 */
using System.Windows;
using System.Windows.Controls;

namespace ralvaTra.Signum.Controls.Transformations
{
    /// <summary>
    /// Interaction logic for TransformationControlSettingsSimple.xaml
    /// </summary>
    public partial class TransformationControlSettingsSimple : UserControl
    {
        public TransformationControlSettingsSimple()
        {
            InitializeComponent();
        }
    }
}
