/*
 * Code-behind for a settings user control whose content comes entirely from its XAML; the
 * constructor only loads that markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace ralvaTra.Signum.Controls.Transformations
{
    /// <summary>
    /// Interaction logic for TransformationControlSettingsAdvanced.xaml
    /// </summary>
    public partial class TransformationControlSettingsAdvanced : UserControl
    {
        public TransformationControlSettingsAdvanced()
        {
            InitializeComponent();
        }
    }
}
