/*
 * Opens a halfwave decomposition view. The constructor sets a HalfwaveDecompositionViewModel built
 * from the state manager as DataContext, shows the window and only then hands the model the trace,
 * start time and duration.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.ViewModels;

namespace ralvaTra.Signum.Controls.TraceControls.Measurements
{
  /// <summary>
  /// Interaction logic for HalfwaveDecompositionWindow.xaml
  /// </summary>
  public partial class HalfwaveDecompositionWindow : Window
  {
    public HalfwaveDecompositionWindow(SignumStateManager state,
                                       MontageTrace trace,
                                       DateTime startTime,
                                       TimeSpan duration)
    {
      InitializeComponent();

      var vm = new HalfwaveDecompositionViewModel(state);
      DataContext = vm;
      Show();
      vm.SetInfo(trace, startTime, duration);
    }
  }
}
