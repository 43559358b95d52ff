/*
 * Code-behind whose only work is loading the control's XAML in the constructor.
 */
using System.Windows.Controls;

namespace ralvaTra.Signum.Controls.TraceControls
{
  /// <summary>
  /// Interaction logic for CatchupCountdownAndAbortControl.xaml
  /// </summary>
  public partial class CatchupCountdownAndAbortControl : UserControl
  {
    public CatchupCountdownAndAbortControl()
    {
      InitializeComponent();
    }

  }
}
