/*
 * Ends the dialog that hosts the amplifier search, reporting true for OK and false for Close; the
 * window is found through the GetParentWindow helper on each use.
 */
namespace ralvaTra.Acquire.Controls
{
    using System.Windows;
    using System.Windows.Controls;
    using Toolbox.Utils.UITools;

    /// <summary>
    /// Interaction logic for AmplifierSearch.xaml
    /// </summary>
    public partial class AmplifierSearch : UserControl
    {
        public AmplifierSearch()
        {
            this.InitializeComponent();
        }

        private void PART_Close_Click( object sender, RoutedEventArgs e )
        {
            this.GetParentWindow().DialogResult = false;
            this.GetParentWindow().Close();
        }

        private void PART_OK_Click( object sender, RoutedEventArgs e )
        {
            this.GetParentWindow().DialogResult = true;
            this.GetParentWindow().Close();
        }
    }
}
