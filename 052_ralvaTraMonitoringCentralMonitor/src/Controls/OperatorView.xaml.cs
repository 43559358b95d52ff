/*
 * Code-behind for the operator view. Besides loading its XAML, it has a size-change handler that
 * shows the control's own close buttons only when the main window lacks a standard single border.
 */
using System.Windows;
using System.Windows.Controls;
using ralvaTra.Acquire.ViewModels;
using ralvaTra.Signum.ViewModels;
using log4net;
using Toolbox.Utils;

namespace ralvaTra.Monitoring.CentralMonitor.Controls
    {
    /// <summary>
    /// Interaction logic for OperatorView.xaml
    /// </summary>
    public partial class OperatorView : UserControl
        {

        public OperatorView()
            {
            InitializeComponent();
            }

        private void _SizeChanged(object sender, SizeChangedEventArgs e)
            {
            // When there is no main window yet, the custom buttons stay visible.
            if (Application.Current.MainWindow != null &&  Application.Current.MainWindow.WindowStyle == WindowStyle.SingleBorderWindow)
                {
                CustomCloseButtons.Visibility = Visibility.Hidden;
                }
            else
                {
                CustomCloseButtons.Visibility = Visibility.Visible;
                }
            }
        }
    }
