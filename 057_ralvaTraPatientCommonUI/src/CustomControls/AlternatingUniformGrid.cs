/*
 * Uniform grid that picks its own row and column counts from the child count before each measure.
 * It grows so the grid stays square or one step longer along Orientation. Rows and Columns values
 * set from outside are overwritten on every measure.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace ralvaTra.Patient.CommonUI.CustomControls
{
    public class AlternatingUniformGrid : UniformGrid
    {
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register("Orientation", typeof(Orientation), typeof(AlternatingUniformGrid), new PropertyMetadata(Orientation.Horizontal));

        public Orientation Orientation
        {
            get { return (Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        protected override Size MeasureOverride(Size constraint)
        {
            Rows = 1;
            Columns = 1;
            // Horizontal example: 2 children give 1x2. 3 give 2x2, since rows differ from columns.
            // 5 give 2x3, and 7 give 3x3. Vertical swaps rows and columns. Zero or one child
            // leaves 1x1.
            for (int i = 2; i <= Children.Count; i++)
                if (i > Rows * Columns)
                    if (Rows == Columns)
                        if (Orientation == Orientation.Horizontal)
                            Columns++;
                        else
                            Rows++;
                    else
                        if (Orientation == Orientation.Horizontal)
                            Rows++;
                        else
                            Columns++;

            return base.MeasureOverride(constraint);
        }
    }
}
