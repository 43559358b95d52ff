/*
 * A trend control for a signed percentage. Its amplitude choices span -100 to 100 %, it starts at
 * the full -100 to 100 range with traces drawn fully opaque, and it clamps the overview limits so
 * the scale stays within ±100 % but never narrower than ±10 %.
 */
using ralvaTra.Signum.Controls.CommonControls;
using ralvaTra.Signum.ViewModels;
using System;
using System.Windows;
using Toolbox.Utils;

namespace ralvaTra.Signum.Controls.Transformations
{
    public class BrainSymmetry : GeneralTrend
    {
        static BrainSymmetry()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(BrainSymmetry), new FrameworkPropertyMetadata(typeof(BrainSymmetry)));
        }

        public BrainSymmetry()
        {
            MaxAmplitudes = new ValuesWithUnit(new double[] { 20, 50, 100}, "%", 0, "MaxAmplitudes", "MaxAmplitude");
            MaxAmplitudes.Select(100);

            MinAmplitudes = new ValuesWithUnit(new double[] { -100, -50, -20, 0, 20, 50 }, "%", 0, "MinAmplitudes", "MinAmplitude");
            MinAmplitudes.Select(-100);
            // Traces are drawn fully opaque for this trend.
            _traceOpacity = 1;
        }

        /// <summary>
        /// The unit is fixed to % for every item; with a null item only the field is updated.
        /// </summary>
        protected override void _SetSignalUnit(TransformationItem item)
        {
            _signalUnitText = "%";

            if (item != null)
            {
                item.SignalUnit = _signalUnitText;
            }
        }

        /// <summary>
        /// The upper bound is forced into [10, 100] and the lower into [-100, -10]. A MaxValue of
        /// 150 becomes 100 and one of 5 becomes 10; a MinValue of -3 becomes -10 and one of -250
        /// becomes -100.
        /// </summary>
        protected override void _CheckMaxValues()
        {
            Overview.MaxValue = Math.Min(100, Overview.MaxValue);
            Overview.MinValue = Math.Max(-100, Overview.MinValue);
            Overview.MaxValue = Math.Max(10, Overview.MaxValue);
            Overview.MinValue = Math.Min(-10, Overview.MinValue);
        }
    }
}
