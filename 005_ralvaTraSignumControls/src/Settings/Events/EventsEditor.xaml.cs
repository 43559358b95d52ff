/*
 * Code-behind for a user control whose constructor only loads its XAML-defined content and adds no
 * further behavior.
 */
using ralvaTra.Patient.Controls;
using log4net;
using System.Windows;
using System.Windows.Controls;

namespace ralvaTra.Signum.Controls.Settings.Events
{
    /// <summary>
    /// Interaction logic for EventsEditor.xaml
    /// </summary>
    public partial class EventsEditor : UserControl
    {
        public EventsEditor()
        {
            this.InitializeComponent();
        }
    }
}
