/*
 * Creates the auditing control and, at run time only, sets its data context to an AuditViewModel
 * resolved from a shared Unity container.
 */
using ralvaTra.Patient.ViewModels.Admin;
using Unity;
using System.Windows.Controls;
using System.ComponentModel;
using Toolbox;

namespace ralvaTra.Patient.Controls.AdminViewControls
{
    /// <summary>
    /// Interaction logic for AuditingView.xaml
    /// </summary>
    public partial class AuditingView : UserControl
    {
        public AuditingView()
        {
            InitializeComponent();

            // In the designer no view model is resolved, so the control shows without a data
            // context.
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                DataContext = Toolbox.Utils.UnityResolver.UnityContainer.Resolve<AuditViewModel>();
            }
        }
    }
}
