/*
 * A draggable dialog window. Its title and message are string dependency properties, so they can
 * be bound. The button and the Close command both close it.
 */
using System.Windows;
using System.Windows.Input;

namespace ralvaTra.Monitoring.TeamMonitor.Controls
{
    public partial class WarningMessageBox : Window
    {
        public WarningMessageBox()
        {
            InitializeComponent();
        }

        public string TitleText
        {
            get { return (string)GetValue(TitleTextProperty); }
            set { SetValue(TitleTextProperty, value); }
        }

        public string Message
        {
            get { return (string)GetValue(MessageProperty); }
            set { SetValue(MessageProperty, value); }
        }

        public static readonly DependencyProperty MessageProperty = DependencyProperty.Register("Message", typeof(string), typeof(WarningMessageBox));
        public static readonly DependencyProperty TitleTextProperty = DependencyProperty.Register("TitleText", typeof(string), typeof(WarningMessageBox));

        private void _OnButtonClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void _CloseCommandOnExecute(object sender, ExecutedRoutedEventArgs e)
        {
            Close();
        }

        private void _Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove is only valid while the left button is pressed, so other buttons are
            // filtered out first.
            if (e.ChangedButton == MouseButton.Left)
                DragMove();
        }
    }
}
