/*
 * Code-behind for a user control whose constructor only loads its XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;

namespace ralvaTra.Signum.Controls.Settings.Events
{
    /// <summary>
    /// Interaction logic for EventProperties.xaml
    /// </summary>
    public partial class EventProperties : UserControl
    {
        public EventProperties()
        {
            this.InitializeComponent();
        }
    }
}
