/*
 * Operator view control that shows or hides its custom close buttons, depending on the main
 * window's border style, whenever its size changes.
 */
using System.Windows;
using System.Windows.Controls;

namespace ralvaTra.Monitoring.TeamMonitor.Controls
{
    public partial class OperatorView : UserControl
    {
        public OperatorView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Visibility is checked again on every size change. A null main window falls to the else
        /// branch, so the custom buttons show, as they do for any other window style.
        /// </summary>
        private void _SizeChanged(object sender, SizeChangedEventArgs e)
        {
            //we are on debug display mode
            if (Application.Current.MainWindow != null && Application.Current.MainWindow.WindowStyle == WindowStyle.SingleBorderWindow)
                CustomCloseButtons.Visibility = Visibility.Hidden;
            else
                CustomCloseButtons.Visibility = Visibility.Visible;
        }
    }
}
