/*
 * Builds the window and binds it to a ViewModel made from the first two command-line arguments,
 * the URL and the executable.
 */
using System.Windows;

namespace ClientUpdate
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            // Element 0 is the program path, so fewer than 3 means a missing argument and the
            // process exits with -1.
            if (System.Environment.GetCommandLineArgs().Length < 3)
            {
                System.Environment.Exit(-1);
                return;
            }
            string[] args = System.Environment.GetCommandLineArgs();
            DataContext = new ViewModel(args[1], args[2]);
        }
    }
}
