/*
 * Import view whose DataContext, outside the designer, is an ImportViewModel3 resolved from the
 * Unity container.
 */
namespace ralvaTra.Patient.Controls.PatientViewControls {
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using ralvaTra.Patient.ViewModels;
    using Toolbox.Utils;
    using Unity;

    public partial class ImportView: UserControl {
        public ImportView () {
            InitializeComponent();

            // In the designer the container is not used and DataContext stays unset.
            if(!DesignerProperties.GetIsInDesignMode(this)){
                DataContext = UnityResolver.UnityContainer.Resolve<ImportViewModel3>();
            }
        }
    }
}
