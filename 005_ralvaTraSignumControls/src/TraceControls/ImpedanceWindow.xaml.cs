/*
 * Displays impedance results in a window that opens at a fixed 600 by 600 size and switches to
 * sizing itself to its content once loaded. Closing empties the results list first, and dragging
 * with the left button moves the window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ralvaTra.Signum.Controls.TraceControls
{
    /// <summary>
    /// Interaction logic for ImpedanceWindow.xaml
    /// </summary>
    public partial class ImpedanceWindow : Window
    {
        public ImpedanceWindow()
        {
            InitializeComponent();

            this.Width = 600;
            this.Height = 600;
            // Manual sizing lets the fixed size take effect first, until OnWindowLoaded switches
            // to content sizing.
            SizeToContent = SizeToContent.Manual;

            Loaded += OnWindowLoaded;
        }

        private void OnCloseClick(object sender, RoutedEventArgs e)
        {
            PART_ImpedanceResults.ItemsSource.Clear();
            Loaded -= OnWindowLoaded;
            Close();
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                this.DragMove();
            }
        }

        void OnWindowLoaded(object sender, EventArgs e)
        {
            SizeToContent = SizeToContent.WidthAndHeight;
            UpdateLayout();
        }
    }
}
