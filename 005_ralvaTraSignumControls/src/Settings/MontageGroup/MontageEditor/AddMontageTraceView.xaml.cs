/*
 * Code-behind for a view that holds an auto-complete box named PART_ActiveBox. The bool dependency
 * property FocusActiveTextBox works as a focus trigger. When it becomes true, the
 * OnPropertyChanged override asks AutoCompleteBoxHelper to focus that box's text box. Setting it
 * to false does nothing.
 */
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using ralvaTra.Patient.CommonUI;

namespace ralvaTra.Signum.Controls.Settings.MontageGroup.MontageEditor
{
    /// <summary>
    /// Interaction logic for AddMontageTraceView.xaml
    /// </summary>
    public partial class AddMontageTraceView : UserControl 
    {
        #region Public Fields
        public bool FocusActiveTextBox
        {
            get => (bool)GetValue(FocusActiveTextBoxProperty);
            set => SetValue(FocusActiveTextBoxProperty, value);
        }

        #endregion
        #region Static Fields

        /// <summary>
        /// Defaults to false. A dependency property only reports a change when its value changes,
        /// so it must be set back to false before a second true can focus the box again.
        /// </summary>
        public static readonly DependencyProperty FocusActiveTextBoxProperty
            = DependencyProperty.Register(nameof(FocusActiveTextBox),
                typeof(bool), typeof(AddMontageTraceView), new UIPropertyMetadata(false));

        #endregion

        #region Constructor

        public AddMontageTraceView()
        {
            InitializeComponent();
        }

        #endregion
        #region Overrides

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == FocusActiveTextBoxProperty && FocusActiveTextBox)
            {
                AutoCompleteBoxHelper.TryFocusTextBox(PART_ActiveBox);
            }
        }
        #endregion
    }
}
