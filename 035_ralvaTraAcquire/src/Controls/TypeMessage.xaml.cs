using System.Windows;
using System.Windows.Controls;


namespace ralvaTra.Acquire.Controls
{
  /// <summary>
  /// Interaction logic for TypeMessage.xaml
  /// </summary>
  public partial class TypeMessage : UserControl
  {
    /// <summary>
    /// Initializes the TypeMessage which allows a user to enter a message (MWM) to send to the USER.
    /// </summary>
    public TypeMessage ()
    {
      // All layout lives in TypeMessage.xaml; this control adds no event handlers of its own.
      InitializeComponent ();
    }
  }
}
