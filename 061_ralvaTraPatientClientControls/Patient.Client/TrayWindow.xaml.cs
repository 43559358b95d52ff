/*
 * Code-behind of the tray window. It takes its ClientNotifierViewModel from the Unity container,
 * binds to it, and reacts to three property changes: it shows a balloon, opens the tray popup, or
 * shuts down through AppCommon. The tray icon is disposed when the window closes.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls.Primitives;
using ralvaTra.Patient.Client.Controls;
using ralvaTra.Patient.Client.Controls.Controls;
using ralvaTra.Patient.Client.Controls.ViewModels;
using Toolbox.Utils;
using Unity;

namespace ralvaTra.Patient.Client
{
    /// <summary>
    /// The hidden main window: owns the tray icon, shows the view model's balloons and popup, and
    /// ends the program when the view model asks to.
    /// </summary>
    public partial class TrayWindow : Window
    {
        private readonly ClientNotifierViewModel _viewModel;

        public TrayWindow()
        {
            InitializeComponent();
            _viewModel = UnityResolver.UnityContainer.Resolve<ClientNotifierViewModel>();
            DataContext = _viewModel;
            _viewModel.PropertyChanged += _ViewModelPropertyChanged;
        }

        private void _ViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // PropertyChanged may be raised off the UI thread, so handling is queued to the
            // window's dispatcher; each flag is read when the queued action runs, not when the
            // event fired.
            Dispatcher.BeginInvoke(new System.Action(() =>
            {
                switch (e.PropertyName)
                {
                    case "ShowBalloon":
                        // Acts only when the flag is true. The 4000 is the balloon's timeout in
                        // milliseconds.
                        if (_viewModel.ShowBalloon)
                            PART_TaskbarIcon.ShowCustomBalloon(new MessageBalloon { DataContext = _viewModel }, PopupAnimation.Slide, 4000);
                        break;
                    case "ShowPopup":
                        if (_viewModel.ShowPopup)
                            PART_TaskbarIcon.ShowTrayPopup(default(Hardcodet.Wpf.TaskbarNotification.Interop.Point));
                        break;
                    case "ShouldExitApplication":
                        if (_viewModel.ShouldExitApplication)
                            ((AppCommon)Application.Current).ShutdownApp();
                        break;
                }
            }));
        }

        protected override void OnClosed(System.EventArgs e)
        {
            // Disposing the taskbar icon removes it from the notification area.
            PART_TaskbarIcon.Dispose();
            base.OnClosed(e);
        }
    }
}
