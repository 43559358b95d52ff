/*
 * Code-behind for a user control whose content comes entirely from its XAML, which the constructor
 * loads.
 */
using System.Windows;
using System.Windows.Controls;

namespace ralvaTra.Signum.Controls.CommonControls
{
    /// <summary>
    /// Interaction logic for ExamFolderPropertiesPopupDialog.xaml
    /// </summary>
    public partial class ExamFolderProperties : UserControl
    {
        public ExamFolderProperties()
        {
            InitializeComponent();
        }
    }
}
