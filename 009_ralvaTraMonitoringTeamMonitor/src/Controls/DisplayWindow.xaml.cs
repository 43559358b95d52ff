/*
 * A window whose constructor hands its base class an error handler resolved from the shared
 * service container, and then loads the window's markup components. The base constructor runs
 * before the body does, so the handler is resolved before any component exists.
 */
using ralvaTra.Monitoring.TeamMonitor.ViewModels.Displays;
using ralvaTra.Monitoring.TeamMonitor.ViewModels.Thumbnails;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.ViewModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using ralvaTra.Patient.Extensions;
using log4net;
using Toolbox.Utils.Interfaces;
using Color = System.Windows.Media.Color;
using Timer = System.Timers.Timer;
using System.Threading;
using Toolbox.Utils;
using Unity;
using System.Windows.Media.Animation;

namespace ralvaTra.Monitoring.TeamMonitor.Controls
{
    public partial class DisplayWindow : ErrorHandlerWindow
    {
        public DisplayWindow() : base(ServiceContainer.Current.GetService<IErrorHandler>())
        {
            InitializeComponent();
        }
    }
}
