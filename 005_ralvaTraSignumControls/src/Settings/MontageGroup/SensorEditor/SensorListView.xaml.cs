/*
 * Code-behind that only loads the control's XAML-defined layout.
 */
namespace ralvaTra.Signum.Controls.Settings.MontageGroup.SensorEditor
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for SensorListView.xaml
    /// </summary>
    public partial class SensorListView : UserControl
    {
        public SensorListView()
        {
            // Named XAML elements are usable only after this call.
            InitializeComponent();
        }
    }
}
