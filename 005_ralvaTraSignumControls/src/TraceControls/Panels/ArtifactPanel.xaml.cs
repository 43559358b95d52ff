/*
 * Declares an artifact panel that only supplies layout data to PanelItemBase: its header text, a
 * height of 200 when docked, a width of 300 when popped out, and position 3 in the panel order,
 * after the amplitude map's 2.
 */
using System.Windows;
using System.Windows.Controls;
using ralvaTra.Signum.ViewModels;

namespace ralvaTra.Signum.Controls.TraceControls.Panels
{
    /// <summary>
    /// Interaction logic for ArtifactPanel.xaml
    /// </summary>
    public partial class ArtifactPanel : PanelItemBase
    {
        public ArtifactPanel()
        {
            InitializeComponent();
        }

        public override string Header
        {
            get { return "Artifacts"; }
        }

        public override double DesiredHeightInPanel
        {
            get { return 200.0; }
        }

        public override double DesiredWidthPoppedOut
        {
            get { return 300.0; }
        }

        public override int DesiredIndexInPanel
        {
            get { return 3; }
        }
    }
}
