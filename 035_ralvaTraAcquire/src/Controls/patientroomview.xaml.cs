/*
 * Code-behind for two WPF user controls whose constructors only load their XAML-defined content
 * through InitializeComponent.
 */
using System.Windows.Controls;

namespace ralvaTra.Acquire.Controls
{
  /// <summary>
  /// Interaction logic for PatientRoomView.xaml
  /// </summary>
  public partial class PatientRoomView : UserControl
  {
    public PatientRoomView()
    {
      InitializeComponent();
    }
  }

  public partial class SetupView : UserControl
  {
    public SetupView()
    {
      InitializeComponent();
    }
  }
}
