/*
 * An administration screen that swaps places with a PatientView. It listens for that view's
 * AdminRequested event to hide the view and show itself, and its close button reverses the swap.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using ralvaTra.Patient.ViewModels;
using ralvaTra.Patient.ViewModels.Admin;
using Toolbox.Utils;
using Unity;

namespace ralvaTra.Patient.Controls
{
    /// <summary>
    /// The administration screen (own information, users, definitions, reports, auditing, licence).
    /// It replaces the PatientView it is given while open.
    /// </summary>
    public partial class AdminView : UserControl
    {
        private PatientView _patientView;

        public AdminView()
        {
            InitializeComponent();
            // Starts hidden; it becomes visible only through _PatientViewAdminRequested.
            Visibility = Visibility.Collapsed;
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                // Resolved from the Unity container only at run time, so the designer never tries
                // to build these view models.
                PART_Definitions.DataContext = UnityResolver.UnityContainer.Resolve<DefinitionsViewModel>();
                PART_Reports.DataContext = UnityResolver.UnityContainer.Resolve<ReportViewModel>();
                PART_License.DataContext = UnityResolver.UnityContainer.Resolve<LicenseViewModelBase>();
            }
        }

        public PatientView PatientView
        {
            get { return _patientView; }
            set
            {
                // Unhooks the previous view first, so a replaced view can no longer open this
                // screen, and setting the same view twice leaves a single handler.
                if (_patientView != null)
                    _patientView.AdminRequested -= _PatientViewAdminRequested;
                _patientView = value;
                if (_patientView != null)
                    _patientView.AdminRequested += _PatientViewAdminRequested;
            }
        }

        private void _PatientViewAdminRequested(object sender, EventArgs e)
        {
            _patientView.Visibility = Visibility.Collapsed;
            Visibility = Visibility.Visible;
        }

        private void _CloseClick(object sender, RoutedEventArgs e)
        {
            Visibility = Visibility.Collapsed;
            // With no PatientView set, closing only hides this screen.
            if (_patientView != null)
                _patientView.Visibility = Visibility.Visible;
        }
    }
}
