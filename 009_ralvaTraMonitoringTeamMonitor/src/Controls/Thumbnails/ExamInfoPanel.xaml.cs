/*
 * Code-behind that only loads the panel's markup.
 */
using System.Windows.Controls;

namespace ralvaTra.Monitoring.TeamMonitor.Controls.Thumbnails
{
    public partial class ExamInfoPanel : UserControl
    {
        public ExamInfoPanel()
        {
            InitializeComponent();
        }
    }
}
