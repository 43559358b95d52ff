using System;
using System.Windows;
using System.Windows.Controls;

using log4net;

using ralvaTra.Patient.Controls;
using ralvaTra.Acquire.ViewModels;


namespace ralvaTra.Acquire.Controls
{
  /// <summary>
  /// Interaction logic for VitalSignsSettingsView.xaml
  /// </summary>
  public partial class VitalSignsSettingsView : UserControl
  {
    /// <summary>
    /// UI for Vital Signs device settings.  User sets some bits an passes VS Settings to app.
    /// </summary>
    public VitalSignsSettingsView()
    {
      InitializeComponent();
    }


    /// <summary>
    /// Ports are re-read each time the list opens, so a device plugged in after the view loaded
    /// shows up. Items whose DataContext is not this view model are ignored.
    /// </summary>
    private void ComboBox_DropDownOpened(object sender, EventArgs e)
    {
      if (sender is ComboBox cbx)
      {
        if (cbx.DataContext is VS_SettingsPanelViewModel vm)
        {
          vm.UpdateAvailableSerialPorts();
        }
      }
    }
  }
}
