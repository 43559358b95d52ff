/*
 * Code-behind for SensorView. It builds the view from its XAML and declares the PropertyChanged
 * event that the INotifyPropertyChanged interface requires.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using ralvaTra.Signum.Data;

namespace ralvaTra.Signum.Controls.Settings.MontageGroup.SensorEditor
{
    /// <summary>
    /// Interaction logic for SensorView.xaml
    /// </summary>
    public partial class SensorView : UserControl, INotifyPropertyChanged
    {
        public SensorView()
        {
            InitializeComponent();
        }

        #region Implementation of INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
    }
}
