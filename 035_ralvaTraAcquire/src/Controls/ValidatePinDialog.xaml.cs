using System;
using System.Windows;
using System.Windows.Controls;

using log4net;

using Toolbox.Utils;
using Toolbox.Utils.Interfaces;

using ralvaTra.Acquire.ViewModels;
using ralvaTra.Localization;


namespace ralvaTra.Acquire.Controls
{
  public partial class ValidatePinDialog : UserControl
  {
    /// <summary>
    ///   Use the Dot Net Guid struct to store the dummy password.
    /// </summary>
    private static Guid _dummyPassword = new Guid ("{DE238D1C-E98D-40A8-B41C-A2F9775A4DEE}");

    /// <summary>
    /// This dialog implements the view to enter a Pin codes to the Acquire Keyboard.
    /// </summary>
    public ValidatePinDialog ()
    {
      this.InitializeComponent ();
      this.Loaded += (sender, e) =>
      {
        var viewModel = this.DataContext as PinViewModel;
        // DisplayEnteredPasswordIndication is a length, not a PIN. The box gets that many
        // placeholder characters, capped at 20; for example, 8 gives the first 8 characters of the
        // Guid string.
        if ( null != viewModel && viewModel.DisplayEnteredPasswordIndication > 0 )
        {
          //WARNING: This is a hack to reuse the single password field to indicate the length of the given information.
          PART_PinBox.Password = _dummyPassword.ToString ().Substring (0, Math.Min (20, viewModel.DisplayEnteredPasswordIndication));
        }
        // Focus and select all, so the first keystroke replaces the placeholder.
        PART_PinBox.Focus ();
        PART_PinBox.SelectAll ();
      };
    }


    private void _OnOK (object sender, RoutedEventArgs e)
    {
      try
      {
        var viewModel = this.DataContext as PinViewModel;
        // A password that is still a prefix of the placeholder counts as untouched and is sent as
        // empty. An empty box also passes this test and stays empty.
        if ( _dummyPassword.ToString ().StartsWith (PART_PinBox.Password) )
        {
          PART_PinBox.Password = "";
        }
        // Any failure here, including a parent that is not a Window or a null view model, ends in
        // the error message box and leaves the dialog open.
        Window window = this.Parent as Window;
        window.DialogResult = viewModel.ValidatePin (PART_PinBox.SecurePassword);
        window.Close ();
      }
      catch ( Exception exception )
      {
        ServiceContainer.Current.GetService<IMessageBoxService> ().ShowErrorMessage (Strings.MessageBoxErrorCaptionString, exception.ToString (), null);
      }
    }
  }
}
