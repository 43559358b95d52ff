/*
 * Code-behind for the recording view; the constructor only loads the XAML-defined content through
 * InitializeComponent.
 */
namespace ralvaTra.Signum.Controls
{
    using System.Windows;
    using System.Windows.Controls;
    using Patient.Data;
    using ViewModels;

    /// <summary>
    /// Interaction logic for RecordingView.xaml
    /// </summary>
    public partial class RecordingView : UserControl
    {
        public RecordingView()
        {
            InitializeComponent();
        }
    }
}
