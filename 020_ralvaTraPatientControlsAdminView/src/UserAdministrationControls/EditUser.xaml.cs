/*
 * Shows a modal group picker when the group drop-down opens. A UserGroupSelection that shares this
 * control's data context goes inside a TransparentDialog owned by the main window, and the
 * picker's Close event closes that dialog.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ralvaTra.Patient.ViewModels.Admin;

namespace ralvaTra.Patient.Controls.AdminViewControls.UserAdministrationControls;
/// <summary>
/// Interaction logic for EditUser.xaml
/// </summary>
public partial class EditUser : UserControl
{  
    private CommonUI.CustomControls.TransparentDialog _groups;

    public EditUser()
    {
        this.InitializeComponent();
    }
    private void _GroupDropDownOpened(object sender, EventArgs e)
    {
        this._groups = new CommonUI.CustomControls.TransparentDialog();

        UserGroupSelection _ugs = new UserGroupSelection();
        // Because the picker shares this DataContext, it edits the same view model as the form.
        _ugs.DataContext = this.DataContext;
        _ugs.Opacity = 1;


        this._groups.Content = _ugs;

        this._groups.Owner = Application.Current.MainWindow;

        this._groups.VerticalContentAlignment = VerticalAlignment.Center;
        _ugs.Close += this._Close;
        // ShowDialog blocks until _Close runs from the picker's Close event.
        this._groups.ShowDialog();
    }

    private void _Close()
    {

        this._groups.Close();
    }
}
