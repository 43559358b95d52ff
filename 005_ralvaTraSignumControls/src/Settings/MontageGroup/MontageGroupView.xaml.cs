namespace ralvaTra.Signum.Controls.Settings.MontageGroup
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for MontageGroupView.xaml
    /// </summary>
    public partial class MontageGroupView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MontageGroupView"/> class.
        /// </summary>
        public MontageGroupView()
        {
            // Creates the four editor tabs and the outer content host declared in the XAML.
            InitializeComponent();
        }
    }
}
