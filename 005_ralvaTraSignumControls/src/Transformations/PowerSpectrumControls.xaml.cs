/*
 * Hosts the power spectrum's XAML controls and marks left-button releases as handled, so ordinary
 * handlers on parent elements don't receive them.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ralvaTra.Signum.Controls.Transformations
{
    public partial class PowerSpectrumControls : UserControl
    {
        public PowerSpectrumControls()
        {
            InitializeComponent();
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            e.Handled = true;
        }
    }
}
