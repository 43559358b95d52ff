/*
 * Filters a grid's direct visual children by their attached row and column, letting either
 * coordinate act as a wildcard.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Toolbox.Utils.CustomControls
{
    public static class GridExtensions
    {
        /// <summary>
        /// Runs lazily, so the visual tree is read only when the result is enumerated.
        /// </summary>
        public static IEnumerable<UIElement> GetChildren(this Grid grid, int row, int column)
        {
            for (int count = VisualTreeHelper.GetChildrenCount(grid), i = 0; i < count; i++)
            {
                UIElement child = VisualTreeHelper.GetChild(grid, i) as UIElement;
                int r = Grid.GetRow(child);
                int c = Grid.GetColumn(child);
                // -1 matches any index: GetChildren(g, 2, -1) yields every child in row 2,
                // whatever its column.
                if ((r == row || row == -1) && (c == column || column == -1))
                {
                    yield return child;
                }
            }
        }
    }
}
