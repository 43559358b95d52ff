/*
 * Holds the layout and text of one live-event bar as three consecutive widths A, B and C, where C
 * starts at A plus B, and raises a change notification on each set. Setting Row moves Top in steps
 * of RowHeight. Overlaps decides whether two bars can share a row.
 */
using Toolbox.Utils;

namespace ralvaTra.Signum.Controls.TraceControls
{
    public class LiveEventViewModel : NotifyPropertyChanged
    {
        public const double BMinWidth = 4;
        public const double CMinWidth = 80;
        public const double RowHeight = 42;

        private double _aWidth;
        private double _bWidth;
        private double _cWidth;
        private string _caption;
        private long _color;
        private int _row;
        private double _top;

        public double AWidth
        {
            get => _aWidth;
            set
            {
                _aWidth = value;
                _SendPropertyChanged(nameof(AWidth));
            }
        }

        public double BWidth
        {
            get => _bWidth;
            set
            {
                // B never goes below BMinWidth, so setting 0 stores 4.
                if (value < BMinWidth) _bWidth = BMinWidth;
                else _bWidth = value;

                _SendPropertyChanged(nameof(BWidth));
            }
        }

        public double CWidth
        {
            get => _cWidth;
            set
            {
                // Negative widths are stored as 0, so a cursor left of CStart collapses C rather
                // than inverting it.
                if (value < 0) _cWidth = 0;
                else _cWidth = value;

                _SendPropertyChanged(nameof(CWidth));
            }
        }

        public double CStart => AWidth + BWidth;

        public double CEnd => CStart + CWidth;

        public string Caption
        {
            get => _caption;
            set
            {
                _caption = value;
                _SendPropertyChanged(nameof(Caption));
            }
        }

        public long Color
        {
            get => _color;
            set
            {
                _color = value;
                _SendPropertyChanged(nameof(Color));
            }
        }

        /// <summary>
        /// Raises no change notification; only the drawing code reads it.
        /// </summary>
        public bool FlippedOverEnd { get; set; }

        public int Row
        {
            get => _row;
            set
            {
                _row = value;
                _SendPropertyChanged(nameof(Row));

                // Top follows Row; for example, row 3 gives 126.
                Top = _row * RowHeight;
            }
        }

        public double Top
        {
            get => _top;
            set
            {
                _top = value;
                _SendPropertyChanged(nameof(Top));
            }
        }

        public bool IsDuration { get; set; }

        public bool Overlaps(LiveEventViewModel secondModel)
        {
            if (this == secondModel)
                return false;
            if (Row != secondModel.Row)
                return false;
            // Two bars on the same row always overlap when either one is a duration bar.
            if (IsDuration || secondModel.IsDuration && Row == secondModel.Row)
                return true;

            // Two point bars overlap only when their C ranges intersect; for example, 10–90 and
            // 80–160 overlap, while 10–90 and 90–160 do not.
            return CStart < secondModel.CEnd && CEnd > secondModel.CStart;
        }
    }
}
