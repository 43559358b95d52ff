/*
 * Code-behind for a user control whose constructor only loads its XAML markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace ralvaTra.Monitoring.CentralMonitor.Controls
    {
    /// <summary>
    /// Interaction logic for CloseButtons.xaml
    /// </summary>
    public partial class CloseButtons : UserControl
        {
        public CloseButtons()
            {
            InitializeComponent();
            }
        }
    }
