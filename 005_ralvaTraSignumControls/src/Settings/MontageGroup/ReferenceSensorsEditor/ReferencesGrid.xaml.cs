/*
 * Code-behind for ReferencesGrid. The constructor only calls InitializeComponent to build the grid
 * from its XAML, and the class adds no fields, handlers or other behaviour.
 */
using ralvaTra.Signum.Data;
using log4net;
using Unity;
using System.Windows;
using System.Windows.Controls;
using ralvaTra.Localization;
using ralvaTra.Patient.Data;
using Toolbox.Utils.Interfaces;

namespace ralvaTra.Signum.Controls.Settings.MontageGroup.ReferenceSensorsEditor
{
    /// <summary>
    /// Interaction logic for ReferencesGrid.xaml
    /// </summary>
    public partial class ReferencesGrid : UserControl
    {		
        #region Constructor
        
        public ReferencesGrid()
		{
            InitializeComponent();
		}	

		#endregion
    }
}
