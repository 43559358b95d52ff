using System.Windows;
using System.Windows.Controls;


namespace ralvaTra.Acquire.Controls.Routine
{
  /// <summary>
  /// Dialog for editing free Exam Notes.
  /// </summary>
  public partial class EditNotes : Window
  {
    public EditNotes ()
    {
      // The unsaved-changes blinking runs entirely from XAML triggers on text change and on Close.
      this.InitializeComponent ();
    }
  }
}
