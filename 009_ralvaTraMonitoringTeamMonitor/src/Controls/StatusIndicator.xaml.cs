/*
 * Status indicator user control. Its constructor loads the markup-defined component tree, so named
 * elements and bindings declared in markup exist once construction returns.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using ralvaTra.Monitoring.TeamMonitor.ViewModels.Thumbnails;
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
    /// <summary>
    /// Interaction logic for StatusIndicator.xaml
    /// </summary>
    public partial class StatusIndicator : UserControl
    {
        public StatusIndicator()
        {
            InitializeComponent();
        }
    }
}
