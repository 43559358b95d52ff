/*
 * Supplies a user control for exam properties that offers three dependency properties its markup
 * and its hosts can set or bind. IsReadOnly defaults to false, ShowExamPropertiesButtons defaults
 * to true, and Orientation is set to Horizontal by the constructor. It also exposes Now, the
 * current local time.
 */
using ralvaTra.Patient.Data;
using System;
using System.Windows;
using System.Windows.Controls;

namespace ralvaTra.Patient.Controls.PatientViewControls.PatientListControls
{
    public partial class EditExamProperties : UserControl
    {
        public static readonly DependencyProperty IsReadOnlyProperty =
            DependencyProperty.Register(nameof(IsReadOnly), typeof(bool), typeof(EditExamProperties), new UIPropertyMetadata(false));

        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        public static readonly DependencyProperty ShowExamPropertiesButtonsProperty =
           DependencyProperty.Register(nameof(ShowExamPropertiesButtons), typeof(bool), typeof(EditExamProperties), new PropertyMetadata(true));

        public bool ShowExamPropertiesButtons
        {
            get => (bool)GetValue(ShowExamPropertiesButtonsProperty);
            set => SetValue(ShowExamPropertiesButtonsProperty, value);
        }

        /// <summary>
        /// No default is registered, so the value comes from the constructor's local assignment
        /// until a host sets or binds another one.
        /// </summary>
        public static readonly DependencyProperty OrientationProperty =
           DependencyProperty.Register(nameof(Orientation), typeof(Orientation), typeof(EditExamProperties));

        public Orientation Orientation
        {
            get => (Orientation)GetValue(OrientationProperty);
            set => SetValue(OrientationProperty, value);
        }

        public EditExamProperties()
        {
            // This runs before InitializeComponent, so the markup loaded there already sees
            // Horizontal, and a value the host sets afterwards replaces it.
            Orientation = Orientation.Horizontal;
            InitializeComponent();
        }

        /// <summary>
        /// This is a plain property that raises no change notice, so a binding reads the time once
        /// when it is evaluated, not continuously.
        /// </summary>
        public DateTime Now => DateTime.Now;
    }
}
