/*
 * Lays out one printed page from its XAML parts. The constructor places the constant label in
 * column 0, makes the label background transparent and hides the label buttons. Hit testing is
 * turned off because the view is only rendered.
 */
using System.Windows;
using System.Windows.Controls;
using ralvaTra.Signum.Controls.TraceControls;

namespace ralvaTra.Signum.Controls.Print
{
    /// <summary>
    /// Print one page.
    /// </summary>
    public partial class PrintView : UserControl
    {
        public PrintView()
        {
            InitializeComponent();
            Grid.SetColumn(PART_PrintLabel.PART_ConstantLabel, 0);
            PART_PrintLabel.PART_Labels.Background = System.Windows.Media.Brushes.Transparent;
            PART_PrintLabel.PART_LabelButtonControl.Visibility = Visibility.Collapsed;

            IsHitTestVisible = false;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
        }
    }
}
