/*
 * The same Yes/No behaviour as DownloadClientQuestion, used for the update question. The control
 * has to be the direct content of a Window, because each handler casts Parent to Window and calls
 * members on the result.
 */
using System.Windows;
using System.Windows.Controls;


namespace ralvaTra.Patient.Controls
{
    /// <summary>
    /// Interaction logic for DownloadUpdateQuestion.xaml
    /// </summary>
    public partial class DownloadUpdateQuestion : UserControl
    {
        public DownloadUpdateQuestion()
        {
            InitializeComponent();
        }

        private void _YesClick(object sender, RoutedEventArgs e)
        {
            (this.Parent as Window).DialogResult = true;
            (this.Parent as Window).Close();
        }

        private void _NoClick(object sender, RoutedEventArgs e)
        {
            (this.Parent as Window).DialogResult = false;
            (this.Parent as Window).Close();
        }
    }
}
