/*
 * A user control that exposes a HasVideo flag for XAML bindings, false by default. It also handles
 * a slider double-click by moving that slider back to the middle of its range.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ralvaTra.Signum.Controls.Video
{
    /// <summary>
    /// Interaction logic for VideoPlayer.xaml
    /// </summary>
    public partial class VideoPlayer : UserControl
    {
        public static readonly DependencyProperty HasVideoProperty =
            DependencyProperty.Register("HasVideo", typeof(bool), typeof(VideoPlayer), new UIPropertyMetadata(false));

        public bool HasVideo
        {
            get { return (bool)GetValue(HasVideoProperty); }
            set { SetValue(HasVideoProperty, value); }
        }

        public VideoPlayer()
        {
            InitializeComponent();
        }

        private void _SliderMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Slider s = sender as Slider;
            if (s == null)
                return;
            // The midpoint is taken from the slider's own range, so it works for any range; for
            // example, 0..2 gives 1 and -1..1 gives 0. Any sender that is not a Slider is ignored.
            s.Value = (s.Maximum + s.Minimum) / 2;
        }
    }
}
