using System;

using System.Windows;
using System.Windows.Controls;


using log4net;

using ralvaTra.Acquire.ViewModels;

namespace ralvaTra.Acquire.Controls
{
    public partial class HyperVentilation
    {
        private readonly ILog _logger = LogManager.GetLogger(typeof(HyperVentilation));

        /// <summary>
        /// This holds the floating window while the bar is popped out, and is null otherwise.
        /// </summary>
        private Window _popout = null;

        public HyperVentilation()
        {
            InitializeComponent();
        }

        public static readonly DependencyProperty PopoutButtonVisibilityProperty =
          DependencyProperty.Register("PopoutButtonVisibility",
                                      typeof(Visibility),
                                      typeof(HyperVentilation));

        public Visibility PopoutButtonVisibility
        {
            get { return (Visibility)GetValue(PopoutButtonVisibilityProperty); }
            set { SetValue(PopoutButtonVisibilityProperty, value); }
        }




        /// <summary>
        /// Each time the control becomes visible, the bar is moved into its own window. Errors are
        /// logged, and base handling still runs.
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            try
            {
                if (e.Property == IsVisibleProperty && IsVisible)
                {
                    // NOTE Send to pop-out window any time the HV control is made visible including to re-show pop out when we exit RN invoiced state
                    _PopoutHVWindow();
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }

            base.OnPropertyChanged(e);
        }



        /// <summary>
        /// A null Content marks the bar as already popped out, so repeated visibility changes do
        /// not open a second window.
        /// </summary>
        private void _PopoutHVWindow()
        {
            if (Content == null) // Already Popped out, NOTE we also call any time HV is Visible to handle re-appearance after being hidden for RN invoicing and check for already popped out 
                return;


            // HVBar has to leave this control's content before it can be added to the new window's
            // grid, because an element can have only one parent.
            Content = null;


            // make a new window
            Window win = new Window
            {
                Content = new Grid
                {
                    Background = this.Background
                }
            };

            // put the grid for HV bar into it
            (win.Content as Grid).Children.Add(HVBar);

            // The window gets a fixed size: 195 high, and the control's Width plus 5 wide. Min and
            // Max are set to the same values so it cannot be resized. If Width is unset (NaN), the
            // width is NaN too.
            var h = 160.0 + 35.0;
            var w = PART_HyperVentilation.Width + 5.0;

            win.Height = h;
            win.Width = w;
            win.MaxHeight = h;
            win.MaxWidth = w;
            win.MinHeight = h;
            win.MinWidth = w;

            win.WindowStyle = WindowStyle.ToolWindow;

            // The order matters here: the window is shown first and only then given the
            // DataContext.
            win.Show(); // Do this before we set DataContext to invoke MEFED layout
            win.DataContext = this.DataContext;

            win.Closed += _PopoutWindowClosed;

            win.Owner = Application.Current.MainWindow;
            win.Topmost = true;

            win.ShowInTaskbar = false;

            PopoutButtonVisibility = Visibility.Collapsed;


            // jump context to popped-out window
            var hyperventilationViewModel = DataContext as HyperventilationViewModel;
            if (hyperventilationViewModel != null)
            {
                hyperventilationViewModel.PopOut = win;
            }

            _popout = win;
        }



        /// <summary>
        /// Reverses the pop-out. The bar is detached from the window grid and put back as this
        /// control's Content, and the control then collapses until it is made visible again.
        /// </summary>
        private void _PopoutWindowClosed(Object sender,
                                         EventArgs e)
        {
            (sender as Window).DataContext = null;

            Window win = sender as Window;

            (win.Content as Grid).DataContext = null;
            // This assumes the grid holds only HVBar, as placed by _PopoutHVWindow.
            UIElement child = (win.Content as Grid).Children[0];
            (win.Content as Grid).Children.Clear();

            // restore contents to original spot
            Content = child;

            PopoutButtonVisibility = Visibility.Visible;

            // restore context to original pane
            var hyperventilationViewModel = DataContext as HyperventilationViewModel;
            if (hyperventilationViewModel != null)
            {
                hyperventilationViewModel.PopOut = null;
            }

            _popout = null;

            Visibility = Visibility.Collapsed; // collapse until Acquire resends for any re-open (done in _PopoutHVWindow())
        }
    }
}
