/*
 * Code-behind for a settings user control defined wholly in XAML; its constructor does nothing
 * beyond loading that markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace ralvaTra.Signum.Controls.Transformations
{
    /// <summary>
    /// Interaction logic for TransformationControlSettingsMinimal.xaml
    /// </summary>
    public partial class TransformationControlSettingsMinimal : UserControl
    {
        public TransformationControlSettingsMinimal()
        {
            InitializeComponent();
        }
    }
}
