/*
 * Draws a coloured bullet whose tooltip describes the MontageWarning flags set on the control. The
 * ellipse and tooltip come from the control template, which is found through the default style
 * key. _Draw runs once the template is applied and again on every change of
 * MontageWarningInControl. The fill shows the most severe flag present: green, light green,
 * orange, then red, and the tooltip lists one line per flag, or the OK text when none are set.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using ralvaTra.Signum.Data;
using ralvaTra.Localization;
using System.Text;

namespace ralvaTra.Signum.Controls.Settings.MontageGroup.MontageEditor
{
    /// <summary>
    /// These attributes declare the part names that a template for this control is expected to
    /// contain.
    /// </summary>
    [TemplatePart(Name = BulletEllipse, Type = typeof(Ellipse))]
    [TemplatePart(Name = BulletToolTip, Type = typeof(ToolTip))]
    public class WarningBulletControl : Control
    {
        #region Fields

        private const string BulletEllipse = "PART_Ellipse";
        private const string BulletToolTip = "PART_ToolTip";
        private Ellipse _bulletEllipse;
        private ToolTip _bulletToolTip;

        /// <summary>
        /// The value is a MontageWarning that _Draw tests flag by flag with bitwise AND, so several
        /// warnings can be combined in one value.
        /// </summary>
        public static readonly DependencyProperty MontageWarningInControlProperty =
            DependencyProperty.Register("MontageWarningInControl", typeof(MontageWarning), typeof(WarningBulletControl));
        
        #endregion

        #region Constructors and support

        /// <summary>
        /// Overriding DefaultStyleKey makes WPF look up the theme style keyed by this type, which
        /// supplies the template holding the two parts.
        /// </summary>
        static WarningBulletControl()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
                typeof(WarningBulletControl),
                new FrameworkPropertyMetadata(typeof(WarningBulletControl)));
        }

        /// <summary>
        /// When overridden in a derived class, is invoked whenever 
        /// application code or internal processes (such as a rebuilding layout pass)
        /// call <see cref="M:System.Windows.Controls.Control.ApplyTemplate"/>. 
        /// In simplest terms, this means the method is called just before a UI element 
        /// displays in an application. For more information, see Remarks.
        /// </summary>
        public override void OnApplyTemplate()
        {
            _bulletEllipse = GetTemplateChild(BulletEllipse) as Ellipse;
            _bulletToolTip = GetTemplateChild(BulletToolTip) as ToolTip;

            // The opened and closed handlers switch the tooltip's Visibility along with its open
            // state.
            _bulletToolTip.Closed += _BulletToolTipClosed;
            _bulletToolTip.Opened += _BulletToolTipOpened;
            // Drawing here covers a warning value that was set before the template parts existed.
            _Draw();
            base.OnApplyTemplate();
        }

        private void _BulletToolTipOpened(object sender, RoutedEventArgs e)
        {
            _bulletToolTip.Visibility = Visibility.Visible;
        }

        private void _BulletToolTipClosed(object sender, RoutedEventArgs e)
        {
            _bulletToolTip.Visibility = Visibility.Collapsed;
        }

        public MontageWarning MontageWarningInControl
        {
            get { return (MontageWarning)GetValue(MontageWarningInControlProperty); }
            set { SetValue(MontageWarningInControlProperty, value); }
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // Each change of the warning value redraws the bullet and its text.
            if (e.Property == MontageWarningInControlProperty)
                _Draw();

            base.OnPropertyChanged(e);
        }

        #endregion

        #region Bullet drawing

        private void _Draw()
        {
            // Before the template is applied there is nothing to draw into; OnApplyTemplate calls
            // _Draw again later.
            if (_bulletToolTip == null) return;
            _bulletToolTip.Content = Strings.OkString;

            StringBuilder sb = new StringBuilder();

            // The checks below run from mild to severe, and each one overwrites the fill, so the
            // most severe flag decides the colour. For example, DifferentPolarity combined with
            // ComparingAcToDc gives orange, and the tooltip holds two lines.
            _bulletEllipse.Fill = new SolidColorBrush(Colors.Green);
            if ((MontageWarningInControl & MontageWarning.DifferentPolarity) == MontageWarning.DifferentPolarity)
            {
                _bulletEllipse.Fill = new SolidColorBrush(Colors.LightGreen);
                sb.AppendLine(Strings.DifferentPolarityString);
            }
            if ((MontageWarningInControl & MontageWarning.DifferentSensorType) == MontageWarning.DifferentSensorType)
            {
                _bulletEllipse.Fill = new SolidColorBrush(Colors.LightGreen);
                sb.AppendLine(Strings.SensorTypesDifferString);
            }
            
            if ((MontageWarningInControl & MontageWarning.MatchingUnipolarAgainstBipolar) == MontageWarning.MatchingUnipolarAgainstBipolar)
            {
                _bulletEllipse.Fill = new SolidColorBrush(Colors.Orange);
                sb.AppendLine(Strings.MatchingUnipolarAgainstBipolarString);
            }
            if ((MontageWarningInControl & MontageWarning.ComparingAcToDc) == MontageWarning.ComparingAcToDc)
            {
                _bulletEllipse.Fill = new SolidColorBrush(Colors.Orange);
                sb.AppendLine(Strings.ComparingAcToDcString);
            }
            if ((MontageWarningInControl & MontageWarning.ComparingDigitalToAnalog) == MontageWarning.ComparingDigitalToAnalog)
            {
                _bulletEllipse.Fill = new SolidColorBrush(Colors.Orange);
                sb.AppendLine(Strings.ComparingDigitalToAnalogString);
            }
            if ((MontageWarningInControl & MontageWarning.ComparingDifferentUnits) == MontageWarning.ComparingDifferentUnits)
            {
                // Different units is the only red case, and since it is checked last, it overrides
                // every other colour.
                _bulletEllipse.Fill = new SolidColorBrush(Colors.Red);
                sb.AppendLine(Strings.ComparingDifferentUnitsString);
            }

            string warningStr = sb.ToString();
            // When no flag matched, the builder is empty and the tooltip keeps the OK text set
            // above.
            if (!string.IsNullOrWhiteSpace(warningStr))
                _bulletToolTip.Content = warningStr;
        }
        #endregion
    }
}
