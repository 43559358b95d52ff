using System.Windows;
using System.Windows.Controls;
using ralvaTra.Patient.Extensions;
using Toolbox.Utils;


namespace ralvaTra.Patient.Controls.PatientViewControls.NewPatientControls
{
    /// <summary>
    /// Interaction logic for NewPatient.xaml
    /// </summary>
    public partial class NewPatient : UserControl
    {
        /// <summary>
        /// Dependency Property for keeping track of whether to show the patient picture
        /// </summary>
        public static readonly DependencyProperty ShowImageProperty =
            DependencyProperty.Register("ShowImage", typeof(bool), typeof(NewPatient), new UIPropertyMetadata(true));

        /// <summary>
        /// Property to detemine whether to show the patient picture or not.
        /// </summary>
        public bool ShowImage
        {
            // The registered default is true, so the picture shows unless a parent turns it off.
            get { return (bool)GetValue(ShowImageProperty); }
            set { SetValue(ShowImageProperty, value); }
        }


        /// <summary>
        /// Dependency Property for the 'Compact' property.
        /// </summary>
        public static readonly DependencyProperty CompactProperty =
          DependencyProperty.Register("Compact", typeof(bool), typeof(NewPatient));

        /// <summary>
        /// Get/Set 'Compact' property.
        /// </summary>
        public bool Compact
        {
            // Registered without metadata, so Compact defaults to false, the default for bool.
            get { return (bool)GetValue(CompactProperty); }
            set { SetValue(CompactProperty, value); }
        }




        /// <summary>
        /// Constructor
        /// </summary>
        public NewPatient()
        {
            this.InitializeComponent();
        }
    }
}
