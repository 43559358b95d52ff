/*
 * Draws one monitor's panel layout as a square grid of clickable cells and tracks which cell is
 * selected. Setting a MonitorSetupViewModel as DataContext records its monitor UID and builds a
 * grid whose side is the square root of its panel count. Each bordered cell holds a hidden label
 * with its 1-based row and column, and a button showing the exam space assigned there. Clicking a
 * button toggles it as the one selected cell, writes its position and exam space into
 * SettingsCellInfo and raises the single-click event; a double click raises the double-click
 * event. Selection state lives only in button backgrounds, compared against the brushes held in
 * fields.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ralvaTra.Monitoring.CentralMonitor.ViewModels.Settings;

namespace ralvaTra.Monitoring.CentralMonitor.Controls.SettingsView
{
    public partial class DisplaySettings
    {
        /// <summary>
        /// Separator between row and column in each hidden cell label, e.g. "2_3"; _SetActiveCell
        /// splits on it to recover the position.
        /// </summary>
        private char _indexSeparator = '_';

        /// <summary>
        /// Describes the currently selected cell; the owning collection reads it after the click
        /// events.
        /// </summary>
        public SettingsCellInfo SettingsCellInfo { get; set; }

        /// <summary>
        /// Raised after a click has updated the selection and SettingsCellInfo, with
        /// "SettingsCellInfo" as the property name.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChangedButtonSingleClick;
        public event PropertyChangedEventHandler PropertyChangedButtonDoubleClick;

        /// <summary>
        /// Background for an empty, unselected cell; together with the next brush it is what
        /// _IsButtonPressed tests against.
        /// </summary>
        private readonly Brush _customUncheckedBrush = new BrushConverter().ConvertFrom("#8CACDA") as Brush;
        private readonly Brush _customUncheckedWithTextBrush = new BrushConverter().ConvertFrom("#8EBACC") as Brush;
        /// <summary>
        /// Background marking the one selected cell.
        /// </summary>
        private readonly Brush _customCheckedBrush = new BrushConverter().ConvertFrom("#F7D780") as Brush;

        public DisplaySettings()
        {
            InitializeComponent();
            SettingsCellInfo = new SettingsCellInfo();
            DataContextChanged += _OnDataContextChanged;
        }

        /// <summary>
        /// Returns every cell button in this editor to its unselected background, chosen by whether
        /// the button shows an exam space; the collection calls it on editors other than the
        /// clicked one.
        /// </summary>
        public void ResetCellsState()
        {
            foreach (object monitor in MonitorGrid.Children)
            {
                // Only the per-cell Grids hold buttons; the Borders added alongside them are
                // skipped.
                if (monitor is Grid)
                {
                    foreach (object panel in ((Grid)monitor).Children)
                    {
                        if (panel is Button)
                        {
                            Button button = (Button)panel;
                            if (button.Content == null)
                            {
                                button.Background = _customUncheckedBrush;
                            }
                            else
                            {
                                button.Background = _customUncheckedWithTextBrush;
                            }
                        }
                    }
                }
            }
        }

        private void _OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is MonitorSetupViewModel)
            {
                var monitorSetupViewModel = (MonitorSetupViewModel)e.NewValue;
                // The monitor UID is stored before the grid is built, so any cell info reported
                // later carries it.
                SettingsCellInfo.MonitorUID = monitorSetupViewModel.MonitorUID;
                // The panel count is a cell total, so 4 panels yield a 2 by 2 grid.
                _InitGrid((int)Math.Sqrt(monitorSetupViewModel.PanelsCount));
            }
        }

        /// <summary>
        /// Rebuilds the grid in two layers: first a Border per cell, then a per-cell Grid with a
        /// hidden label and a button, so the button sits over the border in the same cell.
        /// </summary>
        private void _InitGrid(int panelsCount)
        {
            MonitorGrid.Children.Clear();
            MonitorGrid.RowDefinitions.Clear();
            MonitorGrid.ColumnDefinitions.Clear();

            for (var index = 0; index < panelsCount; index++)
            {
                var columnDefinition = new ColumnDefinition();
                // Each column and row gets 100 / n stars, e.g. 25 each for n = 4, so all cells are
                // equal.
                double columnWidth = (double)100 / panelsCount;
                columnDefinition.Width = index == panelsCount ? new GridLength(0, GridUnitType.Auto) : new GridLength(columnWidth, GridUnitType.Star);
                MonitorGrid.ColumnDefinitions.Add(columnDefinition);
            }

            for (var index = 0; index < panelsCount; index++)
            {
                var rowDefinition = new RowDefinition();
                double rowHeight = (double)100 / panelsCount;
                rowDefinition.Height = index == panelsCount ? new GridLength(0, GridUnitType.Auto) : new GridLength(rowHeight, GridUnitType.Star);
                MonitorGrid.RowDefinitions.Add(rowDefinition);
            }

            for (var row = 0; row < panelsCount; row++)
            {
                for (var col = 0; col < panelsCount; col++)
                {
                    var border = new Border();
                    // Outer edges get thickness 2 and inner edges 1; since neighbouring cells each
                    // draw 1, inner lines also come out 2 wide.
                    var thicknesses = new Thickness
                    {
                        Left = col == 0 ? 2 : 1,
                        Right = col == (panelsCount - 1) ? 2 : 1,
                        Top = row == 0 ? 2 : 1,
                        Bottom = row == (panelsCount - 1) ? 2 : 1
                    };
                    border.BorderThickness = thicknesses;
                    border.BorderBrush = new SolidColorBrush(Color.FromRgb(59, 140, 255));
                    Grid.SetColumn(border, col);
                    Grid.SetRow(border, row);
                    MonitorGrid.Children.Add(border);
                }
            }

            for (var rowIndex = 0; rowIndex < panelsCount; rowIndex++)
            {
                for (var columnIndex = 0; columnIndex < panelsCount; columnIndex++)
                {
                    var grid = new Grid();

                    var column = new ColumnDefinition
                    {
                        Width = new GridLength(100, GridUnitType.Star)
                    };
                    grid.ColumnDefinitions.Add(column);

                    var row = new RowDefinition
                    {
                        Height = new GridLength(100, GridUnitType.Star)
                    };
                    grid.RowDefinitions.Add(row);

                    var button = new Button();

                    // This step reads DataContext, so assigned cells are found only once it is
                    // set, as it is when called from _OnDataContextChanged.
                    if (DataContext is MonitorSetupViewModel)
                    {
                        var monitorSetupViewModel = (MonitorSetupViewModel)DataContext;

                        // Cells match by 1-based position with PositionX as the row and PositionY
                        // as the column, for this monitor only; a matching cell shows its exam
                        // space and gets the with-text background.
                        var cellInfo = monitorSetupViewModel.MonitorCells.FirstOrDefault(x => x.PositionX == (rowIndex + 1)
                                                                                              && x.PositionY == (columnIndex + 1)
                                                                                              && x.MonitorUID == monitorSetupViewModel.MonitorUID);
                        if (cellInfo != null)
                        {
                            button.Content = cellInfo.ExamSpace;
                            button.Background = _customUncheckedWithTextBrush;
                        }
                    }
                    button.Style = FindResource("SingleMonitorGridButton") as Style;
                    button.Click += _ButtonBase_OnClick;
                    button.MouseDoubleClick += _ButtonOnMouseDoubleClick;
                    // The hidden label keeps the cell's 1-based position, e.g. row index 1 and
                    // column index 2 give "2_3", which _SetActiveCell parses back.
                    var label = new Label
                    {
                        Content = (rowIndex + 1) + _indexSeparator.ToString() + (columnIndex + 1),
                        Visibility = Visibility.Hidden
                    };
                    grid.Children.Add(label);
                    grid.Children.Add(button);
                    // The rightmost column gets a right margin of 3 instead of 2.
                    var thikness = new Thickness
                    {
                        Left = 2,
                        Right = columnIndex == (panelsCount - 1) ? 3 : 2,
                        Top = 3,
                        Bottom = 2,
                    };

                    grid.Margin = thikness;
                    Grid.SetColumn(grid, columnIndex);
                    Grid.SetRow(grid, rowIndex);
                    MonitorGrid.Children.Add(grid);
                }
            }
        }

        /// <summary>
        /// Toggles the clicked cell while clearing any other selection. Positions are reset to 0
        /// first, so deselecting leaves 0 and 0. Because _IsButtonPressed is true for an unselected
        /// background, other buttons not in that state are reset, and the clicked button becomes
        /// selected if it was unselected, otherwise it reverts.
        /// </summary>
        private void _ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            SettingsCellInfo.PositionX = 0;
            SettingsCellInfo.PositionY = 0;
            foreach (object monitor in MonitorGrid.Children)
            {
                if (monitor is Grid)
                {
                    foreach (object panel in ((Grid)monitor).Children)
                    {
                        if (panel is Button)
                        {
                            Button button = (Button)panel;
                            if (!Equals(button, (Button)sender))
                            {
                                if (!_IsButtonPressed(button))
                                {
                                    _SetUnchceckedBackground(button);
                                }
                            }
                            else
                            {
                                if (_IsButtonPressed(button))
                                {
                                    _SetActiveCell(button);
                                }
                                else
                                {
                                    _SetUnchceckedBackground(button);
                                }
                            }
                        }
                    }
                }
            }

            // Raised after the loop, so listeners see the final SettingsCellInfo.
            PropertyChangedButtonSingleClick?.Invoke(this, new PropertyChangedEventArgs("SettingsCellInfo"));
        }

        private void _ButtonOnMouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs mouseButtonEventArgs)
        {
            // The event carries no cell information; listeners read SettingsCellInfo instead.
            PropertyChangedButtonDoubleClick?.Invoke(this, new PropertyChangedEventArgs("_ButtonOnMouseDoubleClick"));
        }

        /// <summary>
        /// Marks the button selected and copies its exam space, then parses the sibling label:
        /// "2_3" gives PositionX 2 and PositionY 3, and a part that fails to parse gives 0.
        /// </summary>
        private void _SetActiveCell(Button selectedButton)
        {
            selectedButton.Background = _customCheckedBrush;
            Grid parentGrid = selectedButton.Parent as Grid;
            // Content is cast to string, matching the exam space text set in _InitGrid; an empty
            // cell gives null.
            SettingsCellInfo.ExamSpace = (string)selectedButton.Content;
            if (parentGrid != null)
            {
                foreach (object gridElement in parentGrid.Children)
                {
                    if (gridElement is Label)
                    {
                        string[] labelContent = ((Label)gridElement).Content.ToString().Split(_indexSeparator);
                        if (labelContent.Length == 2)
                        {
                            int positionX;
                            int.TryParse(labelContent[0], out positionX);
                            SettingsCellInfo.PositionX = positionX;

                            int positionY;
                            int.TryParse(labelContent[1], out positionY);
                            SettingsCellInfo.PositionY = positionY;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when the background colour equals either unselected brush colour, meaning
        /// the button is currently not selected; a non-solid background gives false.
        /// </summary>
        private bool _IsButtonPressed(Button button)
        {
            SolidColorBrush buttonColor = button.Background as SolidColorBrush;
            SolidColorBrush unchekedBrush = _customUncheckedBrush as SolidColorBrush;
            SolidColorBrush uncheckedWithTextBrush = _customUncheckedWithTextBrush as SolidColorBrush;
            return uncheckedWithTextBrush != null
                   && buttonColor != null && unchekedBrush != null
                   && (buttonColor.Color == unchekedBrush.Color || (buttonColor.Color == uncheckedWithTextBrush.Color));
        }

        /// <summary>
        /// Picks the unselected brush by whether the button shows an exam space.
        /// </summary>
        private void _SetUnchceckedBackground(Button button)
        {
            button.Background = button.Content == null ? _customUncheckedBrush : _customUncheckedWithTextBrush;
        }
    }
}
