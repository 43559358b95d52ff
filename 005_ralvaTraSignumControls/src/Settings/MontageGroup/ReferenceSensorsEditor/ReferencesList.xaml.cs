/*
 * Code-behind for ReferencesList. The constructor only calls InitializeComponent to build the list
 * from its XAML, and no further logic is added here.
 */
using System.Windows;
using System.Windows.Controls;
using ralvaTra.Patient.CommonUI;
using ralvaTra.Patient.Controls;
using ralvaTra.Patient.Extensions;

namespace ralvaTra.Signum.Controls.Settings.MontageGroup.ReferenceSensorsEditor
{
    /// <summary>
    /// Interaction logic for ReferencesList.xaml
    /// </summary>
    public partial class ReferencesList : UserControl
    {
        #region Constructor

        public ReferencesList()
        {InitializeComponent();
        }
        #endregion
    }
}
