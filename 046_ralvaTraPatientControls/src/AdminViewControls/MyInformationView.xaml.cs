/*
 * Code-behind for the my-information view; its constructor only loads the XAML-defined layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace ralvaTra.Patient.Controls.AdminViewControls
{
    /// <summary>
    /// Interaction logic for MyInformationView.xaml
    /// </summary>
    public partial class MyInformationView
    {
        public MyInformationView()
        {
            this.InitializeComponent();
        }
    }
}
