/*
 * Hosts user administration, taking its UserAdminViewModel3 from the shared Unity container.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using ralvaTra.Patient.ViewModels.Admin;
using Unity;
using Toolbox.Utils;

namespace ralvaTra.Patient.Controls.AdminViewControls;

/// <summary>
/// Interaction logic for UserAdministrationView.xaml
/// </summary>
public partial class UserAdministrationView : UserControl
{
    public UserAdministrationView()
    {
        InitializeComponent();

        // This is skipped in the XAML designer, so design-time rendering resolves nothing from the
        // container.
        if (!DesignerProperties.GetIsInDesignMode(this))
        {
            DataContext = UnityResolver.UnityContainer.Resolve<UserAdminViewModel3>();
        }

    }
}
