/*
 * Compact variant of the my-information view; the code-behind only loads the layout from XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace ralvaTra.Patient.Controls.AdminViewControls
{
    /// <summary>
    /// Interaction logic for MyInformationViewCompact.xaml
    /// </summary>
    public partial class MyInformationViewCompact
    {
        public MyInformationViewCompact()
        {
            this.InitializeComponent();
        }
    }
}
