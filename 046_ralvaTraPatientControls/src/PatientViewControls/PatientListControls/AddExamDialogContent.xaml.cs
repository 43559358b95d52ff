/*
 * Supplies the body of an exam-adding dialog that sits directly as a Window's content. When loaded
 * it focuses the PART_ExamId box, whose whole text is selected each time the box gets keyboard
 * focus or mouse capture. Cancel closes the parent window with DialogResult false and apply closes
 * it with DialogResult true.
 */
using ralvaTra.Localization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ralvaTra.Patient.Controls.PatientViewControls.PatientListControls
{

    public partial class AddExamDialogContent : UserControl
    {
        public AddExamDialogContent()
        {
            InitializeComponent();
            this.Loaded += _Loaded;

            PART_ExamId.GotKeyboardFocus += PART_ExamId_GotKeyboardFocus;
            // Both events lead to SelectAll, so the text is selected whether the box is reached by
            // keyboard or by a mouse click.
            PART_ExamId.GotMouseCapture += PART_ExamId_GotMouseCapture;
        }

        private void PART_ExamId_GotMouseCapture(object sender, MouseEventArgs e)
        {
            PART_ExamId.SelectAll();
        }

        private void PART_ExamId_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            PART_ExamId.SelectAll();
        }

        private void _Loaded(object sender, RoutedEventArgs e)
        {
            // Focusing here raises GotKeyboardFocus, so the box opens with its text already
            // selected.
            PART_ExamId.Focus();
        }

        private void _CancelClick(object sender, RoutedEventArgs e)
        {
            (this.Parent as Window).DialogResult = false;
            (this.Parent as Window).Close();
        }
        
        /// <summary>
        /// The parent must be the Window itself; true is the value the caller's ShowDialog returns.
        /// </summary>
        private void _ApplyClick(object sender, RoutedEventArgs e)
        {
             (this.Parent as Window).DialogResult = true;
            (this.Parent as Window).Close();
        }
    }
}
