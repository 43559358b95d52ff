/*
 * Text box that starts a search when Enter is pressed, by running the SearchCommand of the
 * ISearchViewModel set as DataContext.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ralvaTra.Patient.Data;

namespace ralvaTra.Patient.Controls.CommonControls
{
    /// <summary>
    /// Interaction logic for SearchTextBox.xaml
    /// </summary>
    public partial class SearchTextBox : UserControl
    {
        public SearchTextBox()
        {
            this.InitializeComponent();
        }

        private void _TextBoxPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return || e.Key == Key.Return)
            {
                var vm = this.DataContext as ISearchViewModel;
                // The command runs only when CanExecute allows it; other keys, or an Enter the
                // command refuses, leave Handled false so the text box still receives them.
                if (vm!.SearchCommand.CanExecute(null))
                {
                    vm.SearchCommand.Execute(null);
                    return;
                }
            }
            
            e.Handled = false;
        }
    }
}
