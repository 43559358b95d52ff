namespace ralvaTra.Signum.Controls.Settings.MontageGroup.ReferenceSensorsEditor
{
    /// <summary>
    /// Interaction logic for FENVEZAReferencesView.xaml
    /// </summary>
    public partial class FENVEZAReferencesView
    {
        public FENVEZAReferencesView()
        {
            InitializeComponent();
        }
    }
}
