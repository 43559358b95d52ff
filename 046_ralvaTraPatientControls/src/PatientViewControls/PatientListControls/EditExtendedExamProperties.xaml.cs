/*
 * A user control whose only logic is an IsReadOnly dependency property that hosts can set or bind,
 * besides loading its XAML components.
 */
using System.Windows;
using System.Windows.Controls;

namespace ralvaTra.Patient.Controls.PatientViewControls.PatientListControls
{
    public partial class EditExtendedExamProperties : UserControl
    {
        /// <summary>
        /// The UIPropertyMetadata makes false the value used until something assigns one.
        /// </summary>
        public static readonly DependencyProperty IsReadOnlyProperty =
           DependencyProperty.Register(nameof(IsReadOnly), typeof(bool), typeof(EditExtendedExamProperties), new UIPropertyMetadata(false));
        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        public EditExtendedExamProperties()
        {
            InitializeComponent();
        }
    }
}
