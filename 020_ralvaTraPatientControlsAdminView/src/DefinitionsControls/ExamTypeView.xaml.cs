/*
 * Code-behind for a WPF user control that adds no logic beyond loading its XAML markup.
 */
using System.Windows;
using System.Windows.Controls;
using ralvaTra.Patient.ViewModels;
using ralvaTra.Localization;

namespace ralvaTra.Patient.Controls.AdminViewControls.DefinitionsControls
{
    /// <summary>
    /// Interaction logic for ExamTypeView.xaml
    /// </summary>
    public partial class ExamTypeView : UserControl
    {
        public ExamTypeView()
        {
            // InitializeComponent must run before any code touches elements declared in the XAML.
            InitializeComponent();
        }
    }
}
