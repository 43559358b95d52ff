/*
 * When the TextBox raising IsEnabledChanged has just become enabled, it takes keyboard focus.
 * Focus is skipped when it is disabled.
 */
using System.Windows;
using System.Windows.Controls;

namespace ralvaTra.Patient.Controls.AdminViewControls.UserAdministrationControls;
/// <summary>
/// Interaction logic for EditUserGroup.xaml
/// </summary>
public partial class EditUserGroup : UserControl
{
    public EditUserGroup()
    {
        InitializeComponent();
    }
    private void _IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        var _tb = sender as TextBox;
        if (_tb.IsEnabled)
        {
            _tb.Focus();
        }
    }

}
