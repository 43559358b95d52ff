/*
 * Window code-behind that hands the error handler from the shared service container to its
 * ErrorHandlerWindow base, then loads its XAML.
 */
using System.Windows;
using System.Windows.Controls;
using Toolbox.Utils;
using Toolbox.Utils.Interfaces;

namespace ralvaTra.Monitoring.CentralMonitor.Controls
    {
    /// <summary>
    /// Interaction logic for DisplayWindow.xaml
    /// </summary>
    public partial class DisplayWindow : ErrorHandlerWindow
        {
        public DisplayWindow():base(ServiceContainer.Current.GetService<IErrorHandler>())
            {
            InitializeComponent();
            }
        }
    }
