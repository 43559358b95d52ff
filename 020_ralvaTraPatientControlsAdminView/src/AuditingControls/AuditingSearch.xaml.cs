/*
 * WPF user control code-behind whose constructor only loads its XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;

namespace ralvaTra.Patient.Controls.AdminViewControls.AuditingControls
{
    /// <summary>
    /// Interaction logic for AuditingSearch.xaml
    /// </summary>
    public partial class AuditingSearch : UserControl
    {
        public AuditingSearch()
        {
            // Must run before any code touches a named element from the markup.
            InitializeComponent();
        }
    }
}
