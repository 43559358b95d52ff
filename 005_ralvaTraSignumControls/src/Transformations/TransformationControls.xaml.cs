/*
 * Hosts a set of transformation controls, with the settings panel chosen through the
 * ShowTransformationControlSettings dependency property, which defaults to Simple. Left-button
 * releases are marked handled so they do not bubble to parent elements. The delete button closes
 * whichever window contains the clicked element.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
namespace ralvaTra.Signum.Controls.Transformations
{
    public partial class TransformationControls : UserControl
    {

        /// <summary>
        /// Registered as a dependency property so XAML can bind or style the choice; the default
        /// applies when nothing sets it.
        /// </summary>
        public static readonly DependencyProperty ShowTransformationControlSettingsProperty =
            DependencyProperty.Register("ShowTransformationControlSettings", typeof(TransformationControlSettings), typeof(TransformationControls),
                new PropertyMetadata(TransformationControlSettings.Simple));

        public TransformationControlSettings ShowTransformationControlSettings
        {
            get { return (TransformationControlSettings)GetValue(ShowTransformationControlSettingsProperty); }
            set { SetValue(ShowTransformationControlSettingsProperty, value); }

        }

        public TransformationControls()
        {
            InitializeComponent();
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            e.Handled = true;
        }

        /// <summary>
        /// Window.GetWindow finds the window that contains the sender; when the control is not
        /// inside a window it returns null and nothing is closed.
        /// </summary>
        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var window = Window.GetWindow(sender as DependencyObject);
                if (window != null)
                    window.Close();
            }
            catch (Exception)
            {
                
            }
        }
    }
}
