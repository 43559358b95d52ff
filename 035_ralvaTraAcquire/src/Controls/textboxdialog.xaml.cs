/*
 * Text-entry dialog content that focuses its text box on load, and on OK closes the parent window
 * with a true result.
 */
using System.Windows;
using System.Windows.Controls;

namespace ralvaTra.Acquire.Controls
{
  /// <summary>
  /// Interaction logic for TextBoxDialog.xaml
  /// </summary>
  public partial class TextBoxDialog : UserControl
  {
    public TextBoxDialog()
    {
      InitializeComponent();

      // Focus waits for Loaded, when the text box is in the visual tree.
      Loaded += (sender, e) =>
      {
        PART_TextBox.Focus();
      };
    }

    private void _OnOK(object sender, RoutedEventArgs e)
    {
      var window = Parent as Window;
      window.DialogResult = true;
      window.Close();
    }
  }
}
