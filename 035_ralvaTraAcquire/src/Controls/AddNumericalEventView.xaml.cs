/*
 * Ends the dialog that hosts this view, with a true result on OK and false on Close, so the code
 * that showed the dialog can read the choice.
 */
namespace ralvaTra.Acquire.Controls
{
    using System;
    using System.Windows;
    using System.Windows.Controls;

    public partial class AddNumericalEventView : UserControl
    {
        public AddNumericalEventView()
        {
            this.InitializeComponent();
        }

        private void _OnOK( Object sender, RoutedEventArgs e )
        {
            // Reads Parent directly, so this view must be the window's own content.
            var parent = this.Parent as Window;
            parent.DialogResult = true;
            parent.Close();
        }

        private void _OnClose( Object sender, RoutedEventArgs e )
        {
            var parent = this.Parent as Window;
            parent.DialogResult = false;
            parent.Close();
        }
    }
}
