using System.Windows;
using System.Windows.Controls;

namespace ralvaTra.Patient.Controls.PatientViewControls.NewPatientControls
{
    /// <summary>
    /// Interaction logic for PatientPropertiesCompactTwoColumns.xaml
    /// </summary>
    public partial class PatientPropertiesCompactTwoColumns : UserControl
    {
        /// <summary>
        /// Dependency Property for keeping track of whether to show the patient picture or not
        /// </summary>
        public static readonly DependencyProperty ShowImageProperty =
            DependencyProperty.Register("ShowImage", typeof(bool), typeof(PatientPropertiesCompactTwoColumns), new UIPropertyMetadata(true));

        /// <summary>
        /// Property to determine whether to show the patient picture or not.
        /// </summary>
        public bool ShowImage
        {
            get { return (bool)GetValue(ShowImageProperty); }
            // XAML bindings set the dependency property directly and skip this wrapper, so logic
            // added here would not run for them.
            set { SetValue(ShowImageProperty, value); }
        }


        /// <summary>
        /// Dependency property for ReadOnly.
        /// </summary>
        public static readonly DependencyProperty IsReadOnlyProperty =
           DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(PatientPropertiesCompactTwoColumns), new UIPropertyMetadata(false));

        /// <summary>
        /// Get/Set IsReadOnly property.
        /// </summary>
        public bool IsReadOnly
        {
            // The registered default is false, so this is editable unless a parent sets
            // IsReadOnly.
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public PatientPropertiesCompactTwoColumns()
        {
            this.InitializeComponent();
        }
    }
}
