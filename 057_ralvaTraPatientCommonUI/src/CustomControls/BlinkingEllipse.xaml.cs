/*
 * User control whose IsBlinking property starts or stops a storyboard named PART_Fader, taken from
 * the resources of the PART_Ellipse element in its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace ralvaTra.Patient.CommonUI.CustomControls
{
    /// <summary>
    /// Interaction logic for BlinkingEllipse.xaml
    /// </summary>
    public partial class BlinkingEllipse : UserControl
    {
        public static readonly DependencyProperty IsBlinkingProperty = DependencyProperty.Register("IsBlinking", typeof(bool), typeof(BlinkingEllipse));

        public bool IsBlinking
        {
            get { return (bool)GetValue(IsBlinkingProperty); }
            set { SetValue(IsBlinkingProperty, value); }
        }

        /// <summary>
        /// Bindings inside this control's content without an explicit source resolve against this control.
        /// </summary>
        public BlinkingEllipse()
        {
            InitializeComponent();
            ((FrameworkElement)Content).DataContext = this;

            IsBlinking = false;
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            if (e.Property == IsBlinkingProperty)
            {
                // The storyboard is looked up on every change of IsBlinking. Begin runs it from
                // the start and Stop ends it, so toggling repeatedly restarts rather than resumes.
                var storyboard = PART_Ellipse.Resources["PART_Fader"] as System.Windows.Media.Animation.Storyboard;
                if (IsBlinking)
                    storyboard.Begin();
                else
                    storyboard.Stop();
            }

            base.OnPropertyChanged(e);
        }
    }
}
