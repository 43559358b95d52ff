/*
 * Code-behind for a patient edit form: it loads its XAML, takes an EditPatientViewModel from the
 * Unity container as data context, and passes the save and clear button clicks on to that view
 * model.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using ralvaTra.Patient.Extensions;
using ralvaTra.Patient.ViewModels;
using log4net;
using Unity;
using Toolbox.Utils;

namespace ralvaTra.Patient.Controls.PatientViewControls.NewPatientControls
{
    /// <summary>
    /// Interaction logic for EditPatient.xaml
    /// </summary>
    public partial class EditPatient : UserControl
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public EditPatient()
        {
            this.InitializeComponent();

            // Skipped in the designer, so the XAML preview does not try to resolve services from
            // the container.
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                this.DataContext = UnityResolver.UnityContainer.Resolve<EditPatientViewModel>();
            }
        }

        /// <summary>
        /// The conditional call makes this handler do nothing when the data context is not an
        /// EditPatientViewModel.
        /// </summary>
        private void _SaveClick(object sender, RoutedEventArgs e)
        {
            (this.DataContext as EditPatientViewModel)?.ExecuteSavePatient();
        }

        private void _ClearClick(object sender, RoutedEventArgs e)
        {
            (this.DataContext as EditPatientViewModel)?.ExecuteClear();
        }
    }
}
