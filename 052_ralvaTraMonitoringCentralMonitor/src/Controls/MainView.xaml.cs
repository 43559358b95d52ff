/*
 * Code-behind for the main view user control; its constructor only loads its XAML markup.
 */
using System.Windows;
using System.Windows.Controls;
using ralvaTra.Acquire.ViewModels;

namespace ralvaTra.Monitoring.CentralMonitor.Controls
{
    /// <summary>
    /// Interaction logic for MainView.xaml
    /// </summary>
    public partial class MainView : UserControl
    {
        public MainView()
        {
            InitializeComponent();
        }
        
    }
}
