/*
 * A trend control for a ratio shown in percent. It offers maxima from 5 to 100 % and minima from 0
 * to 50 %, starts at the full 0 to 100 % range, and reports % as the signal unit for every item.
 */
using ralvaTra.Signum.Controls.CommonControls;
using ralvaTra.Signum.ViewModels;
using System;
using System.Windows;
using Toolbox.Utils;

namespace ralvaTra.Signum.Controls.Transformations
{
    public class BandPowerRatio : GeneralTrend
    {
        /// <summary>
        /// Set once by the static constructor, before any instance exists.
        /// </summary>
        public static Guid UniqueTypeId;

        static BandPowerRatio()
        {
            UniqueTypeId = new Guid("F1055708-D257-4EA9-B3FD-A30DBB869E73");

            // Makes WPF look up the default style keyed to BandPowerRatio instead of the style for
            // the base class.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(BandPowerRatio), new FrameworkPropertyMetadata(typeof(BandPowerRatio)));
        }

        public BandPowerRatio()
        {
            // There are five choices, and the largest, 100 %, is selected, so the range starts
            // wide open.
            MaxAmplitudes = new ValuesWithUnit(new double[] { 5.0, 10.0, 30.0, 50.0, 100.0 }, "%", 0, "MaxAmplitudes", "MaxAmplitude");
            MaxAmplitudes.Select(100);

            MinAmplitudes = new ValuesWithUnit(new double[] { 0, 5.0, 10.0, 30.0, 50.0 }, "%", 0, "MinAmplitudes", "MinAmplitude");
            MinAmplitudes.Select(0);
        }

        /// <summary>
        /// The unit is always %; with a null item only the field is set.
        /// </summary>
        protected override void _SetSignalUnit(TransformationItem item)
        {
            _signalUnitText = "%";

            if (item != null)
            {
                item.SignalUnit = _signalUnitText;
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
        }
    }
}
