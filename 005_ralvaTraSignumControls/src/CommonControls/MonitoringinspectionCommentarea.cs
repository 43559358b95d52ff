/*
 * Code-behind for a comment area user control; all its content comes from the XAML that the
 * constructor loads.
 */
using System.Windows;
using System.Windows.Controls;

namespace ralvaTra.Signum.Controls.CommonControls
{
    /// <summary>
    /// Interaction logic for MonitoringinspectionCommentarea.xaml
    /// </summary>
    public partial class MonitoringInspectionCommentArea : UserControl
    {
        public MonitoringInspectionCommentArea()
        {
            InitializeComponent();
        }
    }
}
