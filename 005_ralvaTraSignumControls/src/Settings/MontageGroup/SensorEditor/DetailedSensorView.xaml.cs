/*
 * Code-behind that only loads the control's XAML-defined layout.
 */
namespace ralvaTra.Signum.Controls.Settings.MontageGroup.SensorEditor
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for DetailedSensorView.xaml
    /// </summary>
    public partial class DetailedSensorView : UserControl
    {
        public DetailedSensorView()
        {
            // Named XAML elements are usable only after this call.
            InitializeComponent();
        }
    }
}
