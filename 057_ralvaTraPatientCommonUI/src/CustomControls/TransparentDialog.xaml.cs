/*
 * Window whose Loaded handler posts a request that WPF re-evaluate command CanExecute states,
 * showing any exception in a message box. Its close-command handler closes the window. A left
 * press routed to Window_MouseDown drags it.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace ralvaTra.Patient.CommonUI.CustomControls
{
    /// <summary>
    /// Interaction logic for TransparentDialog.xaml
    /// </summary>
    public partial class TransparentDialog
    {
        public TransparentDialog()
        {
            InitializeComponent();
            Loaded += _Loaded;
        }

        private void _Loaded(object sender, RoutedEventArgs e)
        {
            Action a = (() =>
            {
                try
                {
                    CommandManager.InvalidateRequerySuggested();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.ToString());
                }
            });
            Application.Current.Dispatcher.BeginInvoke(a);
        }

        private void _CloseCommandOnExecute(object sender, ExecutedRoutedEventArgs e)
        {
            Close();
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove needs the left button held, hence the button check.
            if (e.ChangedButton == MouseButton.Left)
                DragMove();
        }
    }
}
