/*
 * Supplies the body of a report-adding dialog that is driven by an AddReportViewModel in its
 * DataContext. When loaded it focuses PART_ReportName, whose text is selected each time the box
 * gets keyboard focus or mouse capture. Each time a view model is assigned, the control subscribes
 * to that model's CloseDiagEvent, which closes the parent window. Cancel closes the window with
 * DialogResult false. When the combo box loses mouse capture, a report name that matches a known
 * type is swapped for the selected type's name.
 */
using ralvaTra.Patient.Data;
using ralvaTra.Patient.ViewModels.Reports;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ralvaTra.Patient.Controls.PatientViewControls.PatientListControls
{
    public partial class AddReportDialogContent : UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        public event Action AddReport;

        public event Action CancelAddReport;

        public AddReportDialogContent()
        {
            InitializeComponent();
            this.Loaded += AddReportDialogContent_Loaded;
            PART_ReportName.GotKeyboardFocus += PART_ReportName_GotKeyboardFocus;
            PART_ReportName.GotMouseCapture += PART_ReportName_GotMouseCapture;
            this.DataContextChanged += _AddReportDialogContentDataContextChanged;
        }

        private void _AddReportDialogContentDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A cleared DataContext is skipped, and a subscription made to an earlier view model
            // stays in place.
            if (this.DataContext == null)
                return;
            (this.DataContext as AddReportViewModel).CloseDiagEvent += AddReportDialogContent_CloseDiagEvent;
        }

        /// <summary>
        /// Raised by the view model; the window closes here without this code setting a
        /// DialogResult.
        /// </summary>
        void AddReportDialogContent_CloseDiagEvent(object sender, EventArgs e)
        {
            (this.Parent as Window).Close();
        }

        void PART_ReportName_GotMouseCapture(object sender, MouseEventArgs e)
        {
            PART_ReportName.SelectAll();
        }

        void PART_ReportName_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            PART_ReportName.SelectAll();
        }

        private void AddReportDialogContent_Loaded(object sender, RoutedEventArgs e)
        {
            PART_ReportName.Focus();
        }

        private void _Cancel(object sender, RoutedEventArgs e)
        {
            (this.Parent as Window).DialogResult = false;
            (this.Parent as Window).Close();
        }

        /// <summary>
        /// Declared for INotifyPropertyChanged, but nothing in this class raises it.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        private void ComboBox_LostMouseCapture(object sender, MouseEventArgs e)
        {
            AddReportViewModel model = this.DataContext as AddReportViewModel;
            // The name is replaced only when it equals an existing type's name. For example, with
            // name "A", types "A" and "B", and "B" selected, the name becomes "B". A name that
            // matches no type is kept as typed.
            if (model.ReportTypes.FirstOrDefault(u => u.Name == model.ReportName) != null)
            {
                model.ReportName = model.SelectedReportType.Name;
            }
        }
    }

}
