using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Toolbox.VideoControl;

using ralvaTra.Acquire.ViewModels;

using log4net;

namespace ralvaTra.Acquire.Controls
{
    public partial class PhoticView : UserControl
    {
        #region dependency properties

        /// <summary>
        /// No metadata default is given, so the button starts Visible (the enum's zero value) until
        /// a pop-out collapses it.
        /// </summary>
        public static readonly DependencyProperty PopoutButtonVisibilityProperty = DependencyProperty.Register(nameof(PopoutButtonVisibility), typeof(Visibility), typeof(PhoticView));

        /// <summary>
        /// Gets or sets a Visibility for the Popout button. This property
        /// enables and disables the Visibility of the Popout button used to 
        /// open and close the popout window.
        /// </summary>
        public Visibility PopoutButtonVisibility
        {
            get => (Visibility)GetValue(PopoutButtonVisibilityProperty);
            set => SetValue(PopoutButtonVisibilityProperty, value);
        }

        #endregion dependency properties

        #region fields

        private static readonly ILog _logger = LogManager.GetLogger(typeof(PhoticView));

        /// <summary>
        /// Popout window
        /// </summary>
        private Window _popout;

        #endregion fields

        #region constructors

        public PhoticView()
        {
            InitializeComponent();
        }
        #endregion constructors

        #region methods

        /// <summary>
        /// Becoming visible pops the panel out at once. The Content check in _PopoutPhoticWindow
        /// stops repeated visibility changes from opening a second window. Errors are logged so
        /// base handling still runs.
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            try
            {
                if (e.Property == IsVisibleProperty && IsVisible)
                {
                    _PopoutPhoticWindow();
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
            base.OnPropertyChanged(e);
        }

        /// <summary>
        /// Called after the user wants to popout the window.
        /// </summary>
        /// <param name="sender">The popout button</param>
        /// <param name="e">The Click event parameter</param>
        private void PART_PopoutPhoticWindow_Click(object sender, RoutedEventArgs e)
        {
            _PopoutPhoticWindow();
        }

        /// <summary>
        /// Called after the popout window has been closed so that the PS Stimulus
        /// user control can be restored in the main window.
        /// </summary>
        /// <param name="sender">The popout window</param>
        /// <param name="e">The Closed event parameter</param>
        private void _PopoutWindowClosed(object sender, EventArgs e)
        {
            (sender as Window).PreviewKeyDown -= _PreviewKeyDown;
            (sender as Window).DataContext = null;

            Window wnd = sender as Window;

            (wnd.Content as Grid).DataContext = null;

            // Captured before Clear so the grid has no parent when it is assigned back as Content;
            // an element can have only one parent.
            object content = (wnd.Content as Grid).Children[0] as object;

            (wnd.Content as Grid).Children.Clear();
            Content = content;

            PopoutButtonVisibility = Visibility.Visible;

            if (DataContext is PhoticViewModel vm)
            {
                vm.PopOut = null;
            }

            _popout = null;
            // Collapsing here lets the next show pop the panel out again.
            Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// In most cases the behaviour associated with handling key events
        /// is processed in the ViewModel. In this specific case, because we
        /// are working with windows objects the handling of this event is
        /// done in the view
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Keys are ignored when the data context is not a PhoticViewModel.
                if (DataContext is PhoticViewModel vm)
                {
                    vm.HandleKeyDown(e.Key, e.SystemKey);
                }
            }
            catch (Exception ex1)
            {
                // The error is logged and swallowed so a failed shortcut does not escape the
                // popout's key handler.
                _logger.Error("Unable to process the keyboard shortcut for:" + e.Key.ToString());
                _logger.Error(ex1);
            }
        }

        /// <summary>
        /// Handles with UI and logic of popping the phtostimulator out into
        /// a seperate window.
        /// </summary>
        private void _PopoutPhoticWindow()
        {
            // Handles the case when the control becomes visible or the popup button is pressed
            if (Content == null)
            {
                return;
            }

            // Must come before Children.Add, because PART_Grid has to leave this control before it
            // can join the new grid.
            Content = null;
            Window popout = new Window
            {
                Content = new Grid() { Background = Background },
            };

            (popout.Content as Grid).Children.Add(PART_Grid);

            // The size is this control's XAML size plus room for window chrome, e.g. 300+35 = 335
            // high and 400+5 = 405 wide. If Width or Height is unset, the result is NaN.
            double ph = PART_PhoticView.Height + 35;
            double pw = PART_PhoticView.Width + 5;

            popout.Height = ph;
            popout.Width = pw;
            popout.MaxHeight = ph;
            popout.MaxWidth = pw;
            // Equal min and max values fix the window size.
            popout.MinHeight = ph;
            popout.MinWidth = pw;
            popout.WindowStyle = WindowStyle.ToolWindow;
            popout.Show();
            // The moved grid inherits its data context from the window, so this keeps its bindings
            // on the same view model.
            popout.DataContext = DataContext;
            popout.Closed += _PopoutWindowClosed;
            popout.PreviewKeyDown += _PreviewKeyDown;
            // An owned window stays above the main window and closes with it.
            popout.Owner = Application.Current.MainWindow;
            popout.Topmost = true;
            popout.ShowInTaskbar = false;
            // This is set back to Visible in _PopoutWindowClosed.
            PopoutButtonVisibility = Visibility.Collapsed;

            if (DataContext is PhoticViewModel vm)
            {
                vm.PopOut = popout;
            }

            _popout = popout;
        }

        #endregion methods
    }
}
