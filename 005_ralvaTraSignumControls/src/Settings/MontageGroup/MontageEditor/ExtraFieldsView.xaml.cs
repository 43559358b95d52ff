using ralvaTra.Signum.Data;

namespace ralvaTra.Signum.Controls.Settings.MontageGroup.MontageEditor
{
    /// <summary>
    /// Interaction logic for ExtraFieldsView.xaml
    /// </summary>
    public partial class ExtraFieldsView
    {
        public ExtraFieldsView()
        {
            InitializeComponent();
        }
    }
}
