namespace ralvaTra.Signum.Controls.Settings.MontageGroup.SensorEditor
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Patient.CommonUI;
    using Signum.Data;
    using Label = ralvaTra.Signum.Data.Label;

    /// <summary>
    /// Interaction logic for FENVEZASensorView.xaml
    /// </summary>
    public partial class FENVEZASensorView : UserControl
    {
        #region Fields

        /// <summary>
        /// Dependency property holding the labels selected in the grid.
        /// </summary>
        public static readonly DependencyProperty SelectedLabelsProperty = DependencyProperty.Register("SelectedLabels", typeof(Label[]), typeof(FENVEZASensorView));

        #endregion

        #region Properties
        /// <summary>
        /// Set on every grid selection change. Writing it does not change the grid's selection.
        /// </summary>
        public Label[] SelectedLabels
        {
            get
            {
                return (Label[])GetValue(SelectedLabelsProperty);
            }
            set
            {
                SetValue(SelectedLabelsProperty, value);
            }
        }

        #endregion

        #region Constructors

        public FENVEZASensorView()
        {
            InitializeComponent();
        }
        #endregion

        #region Overrides

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // A click that reaches the view clears the grid selection and ends any cell edit.
            // Unselecting first also raises SelectionChanged.
            PART_DataGrid.UnselectAll();
            DataGridHelper.UneditAllCells(PART_DataGrid);
            base.OnMouseLeftButtonDown(e);
        }

        #endregion

        #region Methods

        #region Implementation

        #region Event handlers

        /// <summary>
        /// Event handler for datagrid's Selectionchanged
        /// </summary>
        /// <param name="sender">DataGrid that triggered</param>
        /// <param name="e">Event arguments</param>
        private void _PARTDataGridSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SelectedLabels = DataGridHelper.GetTypedSelectedItemsAsArray<Label>(PART_DataGrid);
            // Ends editing when nothing is selected, so no cell stays in edit mode without a
            // selected row.
            if (PART_DataGrid.SelectedItem == null)
            {
                DataGridHelper.UneditAllCells(PART_DataGrid);
            }

        }

        /// <summary>
        /// Event handler for Events that are triggered when
        /// TextBox is used as DataTemplate.
        /// </summary>
        /// <param name="sender">TextBox</param>
        /// <param name="e">Event arguments</param>
        protected void _PARTDataGridTextBoxOnLoaded(object sender, RoutedEventArgs e)
        {
            TextBox textBox = sender as TextBox;

            if (textBox != null)
            {
                // Puts a user to a keyboard focus to the name textbox
                Keyboard.Focus(textBox);
                // The editor takes focus as soon as it loads, and the whole value is selected so
                // typing replaces it.
                textBox.CaretIndex = textBox.Text.Length;
                textBox.SelectAll();
            }
        } 
        #endregion

    }
    #endregion // !Implementation

    #endregion // !Methods
}
