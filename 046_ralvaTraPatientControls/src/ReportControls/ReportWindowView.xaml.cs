using ralvaTra.Patient.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace ralvaTra.Patient.Controls.ReportControls
{
    public partial class ReportWindowView :  UserControl
    {
        public ReportWindowView()
        {
            InitializeComponent();
        }

        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var viewModel = this.DataContext as ReportResultViewModel;
            // Selection changes raised while the view is still loading are ignored.
            if (!this.IsLoaded)
                return;

            //Определяем, по какому контролу был клик, возможно, по хост табконтрола (т.е. вложенному табконтролу), а не по вложенному TextBox - тогда не надо менять вью.
            if (!(e.OriginalSource is TabControl)) return;


            var tabControl = sender as TabControl;
            var tabItem = tabControl.SelectedItem as TabItem;

            // Every tab except the edit view refreshes the fixed document.
            if (!(tabItem.Content is ReportResultEditView))
            {
                viewModel.UpdateFixedDoc();
            }
            else
            {
                viewModel.UpdateEditDoc();
            }
        }
    }
}
