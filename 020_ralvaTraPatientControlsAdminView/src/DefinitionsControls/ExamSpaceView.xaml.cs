/*
 * Code-behind for a WPF user control whose layout and bindings live wholly in its XAML markup.
 */
using System.Windows;
using System.Windows.Controls;
using ralvaTra.Patient.ViewModels;
using ralvaTra.Localization;

namespace ralvaTra.Patient.Controls.AdminViewControls.DefinitionsControls
{
    /// <summary>
    /// Interaction logic for ExamSpaceView.xaml
    /// </summary>
    public partial class ExamSpaceView : UserControl
    {
        public ExamSpaceView()
        {
            // InitializeComponent builds the visual tree; the constructor sets no DataContext, so
            // bindings use whatever DataContext the control receives.
            InitializeComponent();
        }
    }
}
